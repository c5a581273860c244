/*
 * Keeps the client's login session: it signs in or registers over the auth gRPC service, holds the
 * access token in memory, and persists the rotating refresh token through SecureTokenStorage.
 * Callers get a token from GetValidAccessTokenAsync. It reuses the cached token until 30 seconds
 * before expiry; otherwise it refreshes under a one-slot semaphore that LogoutAsync also takes. A
 * successful login or refresh goes through ApplyTokens, while a rejected refresh goes through
 * HandleSessionExpired, which wipes the session and raises SessionExpired. The pending e-mail
 * verification handle and the refresh operation id are stored separately, so both survive a
 * restart.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using FenmeNex.Contracts.Auth;
using AuthClient = FenmeNex.Contracts.Auth.AuthService.AuthServiceClient;

namespace FenmeNex.Client.Services;

public sealed class AuthSessionManager
{
    private readonly AuthClient _authClient;
    private readonly SecureTokenStorage _tokenStorage;
    private string? _accessToken;
    private DateTimeOffset _accessTokenExpiresAt = DateTimeOffset.MinValue;
    private string? _refreshToken;
    private string _username = "Pilote";
    private string _email = string.Empty;
    /// <summary>
    /// Admits one caller at a time into refresh and logout, so a refresh cannot overlap a logout or
    /// a second refresh that uses the same rotating token.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Backoff state after network failures: no refresh is sent before this time, and the failure
    /// count, capped at 5, sets the delay.
    /// </summary>
    private DateTimeOffset _nextRefreshAttemptAt = DateTimeOffset.MinValue;
    private int _refreshFailures;
    // Persisted so that an interrupted refresh is resumed with the same
    // operation id after a restart.
    private readonly SecureTokenStorage _refreshOperationStorage;
    /// <summary>
    /// In-memory copy of the stored operation record. It is the hex SHA-256 of the refresh token, a
    /// colon, then a 32-character GUID.
    /// </summary>
    private string? _refreshOperation;
    // The pending verification handle survives a restart.
    private readonly SecureTokenStorage _pendingStorage;
    /// <summary>
    /// Filled lazily from storage by PendingVerificationId; null when nothing is stored.
    /// </summary>
    private string? _pendingHandle;

    public AuthSessionManager(AuthClient authClient, SecureTokenStorage tokenStorage)
    {
        _authClient = authClient;
        _tokenStorage = tokenStorage;
        _refreshOperationStorage = SecureTokenStorage.ForPendingRefresh();
        _pendingStorage = SecureTokenStorage.ForPendingVerification();
    }

    public string? PendingVerificationId
    {
        // Storage is read only while the cached handle is null, so a missing handle is looked up
        // again on every access.
        get => _pendingHandle ??= _pendingStorage.TryLoad();
    }

    private void SavePendingVerification(string handle)
    {
        _pendingHandle = handle;
        _pendingStorage.Save(handle);
    }

    public void ClearPendingVerification()
    {
        _pendingHandle = null;
        _pendingStorage.Clear();
    }

    // Resend a code or change an unverified address.
    public async Task<PendingVerificationResponse> ManageVerificationAsync(bool resend = false,
        string newEmail = "", string password = "")
    {
        try
        {
            // PendingVerificationId falls back to an empty string because generated protobuf
            // string fields reject null.
            return await _authClient.ManageVerificationAsync(new ManageVerificationRequest
            {
                PendingVerificationId = PendingVerificationId ?? "",
                Resend = resend,
                NewEmail = newEmail,
                Password = password
            });
        }
        catch (RpcException)
        {
            // An RPC failure comes back as a response carrying only a user-facing message instead
            // of being thrown.
            return new PendingVerificationResponse
            {
                Message = "Serveur indisponible. Réessaie dans un instant."
            };
        }
    }

    public event Action? SessionExpired;

    /// <summary>
    /// This is based on the refresh token, so a restored session counts as signed in even while no
    /// access token is held, for example after a network failure during restore.
    /// </summary>
    public bool IsAuthenticated => _refreshToken is not null;
    public string Username => _username;
    public string Email => _email;

    public void UpdateUsername(string username)
    {
        // Blank or whitespace names are ignored and the previous name stays.
        if (!string.IsNullOrWhiteSpace(username))
        {
            _username = username;
        }
    }

    public async Task<bool> TryRestoreSessionAsync()
    {
        var savedToken = _tokenStorage.TryLoad();

        if (savedToken is null)
        {
            return false;
        }

        // The stored token is installed first because TryRefreshAccessTokenAsync returns false
        // when no refresh token is set.
        _refreshToken = savedToken;
        // With no access token yet, any failure yields false. A rejected token also clears
        // storage, while a network failure keeps the token for later attempts.
        return await TryRefreshAccessTokenAsync();
    }

    public async Task<(bool Ok, string Message)> LoginAsync(string email, string password)
    {
        try
        {
            var response = await _authClient.LoginAsync(new LoginRequest
            {
                Email = email,
                Password = password,
                DeviceLabel = System.Environment.MachineName
            });

            if (!response.Success)
            {
                // The handle is persisted so an unverified user can later resend the code or
                // change the address through ManageVerificationAsync.
                if (!string.IsNullOrEmpty(response.PendingVerificationId))
                {
                    SavePendingVerification(response.PendingVerificationId);
                }
                return (false, response.Message);
            }

            ApplyTokens(response.AccessToken, response.RefreshToken, response.AccessTokenExpiresAtUnix, response.Username, response.Email);
            // Success installs the tokens and then drops any pending verification handle.
            ClearPendingVerification();
            return (true, response.Message);
        }
        catch (RpcException)
        {
            return (false, "Serveur indisponible. Vérifie ta connexion puis réessaie.");
        }
    }

    public async Task<(bool Ok, string Message, string VerificationId)> RegisterAsync(string username, string email, string password)
    {
        try
        {
            var response = await _authClient.RegisterAsync(new RegisterRequest
            {
                Username = username,
                Email = email,
                Password = password
            });

            // The handle is stored whatever Success says; the separate VerificationId is only
            // returned to the caller.
            if (!string.IsNullOrEmpty(response.PendingVerificationId))
            {
                SavePendingVerification(response.PendingVerificationId);
            }

            return (response.Success, response.Message, response.VerificationId);
        }
        catch (RpcException)
        {
            return (false, "Serveur indisponible. Vérifie ta connexion puis réessaie.", "");
        }
    }

    public async Task<(bool Ok, string Message)> VerifyEmailAsync(string verificationId, string code)
    {
        try
        {
            var response = await _authClient.VerifyEmailAsync(new VerifyEmailRequest
            {
                VerificationId = verificationId,
                Code = code
            });

            // The server's result passes through unchanged, and the pending handle is left in
            // place.
            return (response.Success, response.Message);
        }
        catch (RpcException)
        {
            return (false, "Serveur indisponible. Vérifie ta connexion puis réessaie.");
        }
    }

    public async Task LogoutAsync()
    {
        // Taking the refresh gate makes logout wait for any in-flight refresh. The token rotated
        // by that refresh is then the one sent for revocation, and it cannot be saved again after
        // the clear.
        await _refreshGate.WaitAsync();
        try
        {
            if (_refreshToken is not null)
            {
                try
                {
                    await _authClient.LogoutAsync(new LogoutRequest { RefreshToken = _refreshToken });
                }
                catch (RpcException)
                {
                    // The local session is cleared regardless.
                }
            }

            // Local state is reset even when the server call failed. The pending verification
            // handle is not touched here.
            _accessToken = null;
            _accessTokenExpiresAt = DateTimeOffset.MinValue;
            _refreshToken = null;
            _username = "Pilote";
            _email = string.Empty;
            _tokenStorage.Clear();
            _nextRefreshAttemptAt = DateTimeOffset.MinValue;
            _refreshFailures = 0;
            _refreshOperation = null;
            _refreshOperationStorage.Clear();
        }
        finally
        {
            _refreshGate.Release();
        }
    }

    public async Task<string?> GetValidAccessTokenAsync()
    {
        // This fast path skips the gate. A token expiring at T is reused until T minus 30 s, and
        // after that a refresh is attempted.
        if (_accessToken is not null && DateTimeOffset.UtcNow < _accessTokenExpiresAt.AddSeconds(-30))
        {
            return _accessToken;
        }

        // Returns null only when the refresh path reports failure.
        return await TryRefreshAccessTokenAsync() ? _accessToken : null;
    }

    private async Task<bool> TryRefreshAccessTokenAsync()
    {
        await _refreshGate.WaitAsync();
        try
        {
            // Rechecked inside the gate so callers queued behind a successful refresh reuse its
            // token instead of sending another refresh.
            if (_accessToken is not null && DateTimeOffset.UtcNow < _accessTokenExpiresAt.AddSeconds(-30))
            {
                return true;
            }

            if (_refreshToken is null)
            {
                return false;
            }

            // During backoff no request is sent. The old token still counts as usable until its
            // real expiry, without the 30-second margin.
            if (DateTimeOffset.UtcNow < _nextRefreshAttemptAt)
            {
                return _accessToken is not null && DateTimeOffset.UtcNow < _accessTokenExpiresAt;
            }

            // The operation record is keyed to the current refresh token: 64 hex characters of its
            // SHA-256 plus a colon give a 65-character prefix, so a valid record is 65 + 32 = 97
            // characters long.
            var prefix = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(_refreshToken))) + ":";
            var saved = _refreshOperation ?? _refreshOperationStorage.TryLoad();
            // Resume only the operation belonging to this exact rotating token;
            // any other value would make the recovery idempotency ambiguous.
            if (saved is null || !saved.StartsWith(prefix, StringComparison.Ordinal) ||
                saved.Length != prefix.Length + 32)
            {
                // A new GUID in "N" format (32 hex digits, no hyphens) is persisted before the
                // call, so an interrupted attempt leaves the same id for the retry.
                saved = prefix + Guid.NewGuid().ToString("N");
                _refreshOperationStorage.Save(saved);
            }
            _refreshOperation = saved;

            // Only the GUID part after the prefix is sent as the operation id.
            var response = await _authClient.RefreshTokenAsync(new RefreshTokenRequest
            {
                RefreshToken = _refreshToken,
                OperationId = saved[prefix.Length..]
            });

            // An unsuccessful response is treated like a rejected token and ends the session.
            if (!response.Success)
            {
                HandleSessionExpired();
                return false;
            }

            ApplyTokens(response.AccessToken, response.RefreshToken, response.AccessTokenExpiresAtUnix, response.Username, response.Email);
            return true;
        }
        catch (RpcException rpcException) when (
            rpcException.StatusCode == StatusCode.Unauthenticated ||
            rpcException.StatusCode == StatusCode.PermissionDenied)
        {
            // Unauthenticated and PermissionDenied statuses end the session just like an
            // unsuccessful response.
            HandleSessionExpired();
            return false;
        }
        catch (RpcException)
        {
            // Network interruptions are recoverable: retry after a bounded,
            // jittered backoff instead of hammering the server.
            _refreshFailures = Math.Min(_refreshFailures + 1, 5);
            // The delay is 2^failures seconds capped at 30, plus up to 1 s of jitter: 2, 4, 8 and
            // 16 s, then 30 s from the fifth failure on.
            _nextRefreshAttemptAt = DateTimeOffset.UtcNow.AddSeconds(Math.Min(30, Math.Pow(2, _refreshFailures)) + Random.Shared.NextDouble());
            // The operation record stays stored, so the next attempt resends the same id. The
            // caller still gets true while the old token has not expired.
            return _accessToken is not null && DateTimeOffset.UtcNow < _accessTokenExpiresAt;
        }
        finally
        {
            _refreshGate.Release();
        }
    }

    /// <summary>
    /// Installs new tokens after a login or refresh. It clears the backoff, persists the rotated
    /// refresh token, and discards the operation record, whose prefix belonged to the previous
    /// token.
    /// </summary>
    private void ApplyTokens(string accessToken, string refreshToken, long expiresAtUnix, string username, string email)
    {
        _accessToken = accessToken;
        _nextRefreshAttemptAt = DateTimeOffset.MinValue;
        _refreshFailures = 0;
        _accessTokenExpiresAt = DateTimeOffset.FromUnixTimeSeconds(expiresAtUnix);
        _refreshToken = refreshToken;
        // An empty name from the server falls back to the default display name.
        _username = string.IsNullOrWhiteSpace(username) ? "Pilote" : username;
        _email = email;
        _tokenStorage.Save(refreshToken);
        _refreshOperation = null;
        _refreshOperationStorage.Clear();
    }

    /// <summary>
    /// Credentials and persisted refresh state are cleared before SessionExpired is raised, so
    /// handlers already see a signed-out state.
    /// </summary>
    private void HandleSessionExpired()
    {
        _accessToken = null;
        _refreshToken = null;
        _username = "Pilote";
        _email = string.Empty;
        _tokenStorage.Clear();
        _refreshOperation = null;
        _refreshOperationStorage.Clear();
        SessionExpired?.Invoke();
    }
}
