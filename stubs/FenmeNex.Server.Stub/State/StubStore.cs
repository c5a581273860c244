using System.Buffers.Text;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using FenmeNex.Contracts.Administration;
using FenmeNex.Contracts.Auth;
using FenmeNex.Contracts.Paddock;
using FenmeNex.Contracts.Profile;
using FenmeNex.Server.Stub.Race;
using Google.Protobuf;
using Grpc.Core;

namespace FenmeNex.Server.Stub.State;

/// <summary>
/// Everything the stand-in remembers, in memory, behind one lock: accounts, sign-ins, verification codes, profiles,
/// experience, the paddock. Public methods with no gRPC counterpart are hooks for tests (in-process only).
/// Accounts: passwords of 8 to 128 characters kept as PBKDF2 hashes; a 6-digit code valid 15 minutes with 5 tries,
/// resent at most 5 times, 60 s apart; 5 wrong passwords lock the login for 15 minutes. Access tokens last
/// 15 minutes, refresh tokens 30 days; only hashes of tokens are kept.
/// </summary>
public sealed partial class StubStore
{
    private readonly object _gate = new();
    private readonly TimeProvider _time;
    private readonly TextWriter _mail;
    private readonly RaceClock _race;
    private readonly string _adminEmail, _creatorUrl;
    private readonly Dictionary<string, Account> _accounts = new();
    private readonly Dictionary<string, Pending> _pending = new();
    private readonly Dictionary<string, string> _lastCodes = new();
    private readonly Dictionary<string, SignIn> _refreshTokens = new();
    private readonly Dictionary<string, (SignIn SignIn, DateTimeOffset Expires)> _accessTokens = new();

    public StubStore(StubOptions options, RaceClock race)
    {
        _time = options.Time;
        _mail = options.Mail ?? Console.Out;
        _race = race;
        _adminEmail = Email(options.AdminEmail);
        _creatorUrl = options.PatreonCreatorUrl;
        _capacity = Math.Max(1, options.PaddockCapacity);
        ClientVersion = options.ClientVersion;
    }

    public Hub<IdentityChange> Identities { get; } = new();
    public Hub<PaddockEvent> PaddockEvents { get; } = new();
    public Hub<PredictionSnapshot> ManagedPredictions { get; } = new();
    public Hub<string> Releases { get; } = new();
    public string ClientVersion { get; private set; }

    private DateTimeOffset Now => _time.GetUtcNow();

    private sealed class Pending(string id, string userId, DateTimeOffset expires)
    {
        public readonly string Id = id, UserId = userId;
        public readonly DateTimeOffset Expires = expires;
        public string CodeId = "", Code = "";
        public DateTimeOffset CodeExpires, NextSend;
        public int Tries, Sends = 5;
    }

    private sealed class SignIn(string userId)
    {
        public readonly string UserId = userId;
        public readonly Dictionary<string, (string Operation, RefreshTokenResponse Response)> Rotations = new();
        public string Refresh = "";
        public DateTimeOffset RefreshExpires;
        public bool Revoked;
    }

    public RegisterResponse Register(RegisterRequest request)
    {
        var (username, email) = (request.Username.Trim(), Email(request.Email));
        lock (_gate)
        {
            var problem = UsernameProblem(username, null) ?? EmailProblem(email, null)
                ?? (request.Password.Length is < 8 or > 128 ? "Le mot de passe doit contenir de 8 à 128 caractères." : null);
            if (problem is not null) return new RegisterResponse { Message = problem };
            var salt = RandomNumberGenerator.GetBytes(16);
            var account = new Account
            {
                Id = "u" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant(), Email = email,
                Username = username, PasswordSalt = salt, PasswordHash = HashPassword(request.Password, salt), CreatedAt = Now,
                AvatarPreset = 1 + RandomNumberGenerator.GetInt32(4),
            };
            _accounts[account.Id] = account;
            var pending = StartVerification(account);
            return new RegisterResponse
            {
                Success = true, VerificationId = pending.CodeId, PendingVerificationId = pending.Id,
                Message = $"Compte créé : un code de vérification a été envoyé à {email}.",
            };
        }
    }

    public VerifyEmailResponse VerifyEmail(VerifyEmailRequest request)
    {
        lock (_gate)
        {
            var pending = _pending.Values.FirstOrDefault(item => item.CodeId.Length > 0 && item.CodeId == request.VerificationId);
            var message = pending is null || Now >= pending.CodeExpires || pending.Tries <= 0
                ? "Ce code a expiré ou a été remplacé : demande un nouveau code."
                : request.Code.Trim() != pending.Code
                    ? --pending.Tries > 0 ? $"Code incorrect. Il te reste {pending.Tries} essai(s)." : "Trop d’essais : demande un nouveau code."
                    : null;
            if (message is not null) return new VerifyEmailResponse { Message = message };
            _accounts[pending!.UserId].Verified = true;
            pending.CodeId = "";
            return new VerifyEmailResponse { Success = true, Message = "Adresse vérifiée : tu peux te connecter." };
        }
    }

    /// <summary>Reads the pending verification; with Resend sends a new code; with NewEmail (and the password)
    /// changes the address and sends a code there.</summary>
    public PendingVerificationResponse ManageVerification(ManageVerificationRequest request)
    {
        lock (_gate)
        {
            var response = new PendingVerificationResponse { ServerNowUnix = Now.ToUnixTimeSeconds() };
            if (!_pending.TryGetValue(request.PendingVerificationId, out var pending) || Now >= pending.Expires)
            {
                (response.Missing, response.Message) = (true, "Cette vérification a expiré : connecte-toi pour recevoir un nouveau code.");
                return response;
            }
            var account = _accounts[pending.UserId];
            if (account.Verified)
            {
                (response.Completed, response.Message) = (true, "Adresse déjà vérifiée : connecte-toi.");
                return response;
            }
            var newEmail = Email(request.NewEmail);
            response.Success = true;
            if (request.Resend || newEmail.Length > 0)
            {
                var problem = newEmail.Length > 0 && !PasswordMatches(account, request.Password) ? "Mot de passe incorrect."
                    : newEmail.Length > 0 ? EmailProblem(newEmail, account) : null;
                problem ??= pending.Sends <= 0 ? "Plus aucun renvoi possible pour cette inscription."
                    : Now < pending.NextSend ? $"Patiente encore {(int)Math.Ceiling((pending.NextSend - Now).TotalSeconds)} s avant un nouvel envoi."
                    : null;
                if (problem is null)
                {
                    if (newEmail.Length > 0) account.Email = newEmail;
                    pending.Sends--;
                    SendCode(pending, account);
                }
                (response.Success, response.Message) = (problem is null, problem ?? $"Nouveau code envoyé à {account.Email}.");
            }
            response.VerificationId = Now < pending.CodeExpires && pending.Tries > 0 ? pending.CodeId : "";
            (response.Email, response.ResendsRemaining) = (account.Email, pending.Sends);
            response.NextSendAtUnix = pending.NextSend.ToUnixTimeSeconds();
            return response;
        }
    }

    public LoginResponse Login(LoginRequest request)
    {
        var email = Email(request.Email);
        lock (_gate)
        {
            var account = _accounts.Values.FirstOrDefault(item => item.Email == email);
            if (account is not null && Now < account.LoginLockedUntil)
            {
                return new LoginResponse { Message = $"Trop de tentatives. Réessaie dans {(int)Math.Ceiling((account.LoginLockedUntil - Now).TotalMinutes)} minute(s)." };
            }
            if (account is null || !PasswordMatches(account, request.Password))
            {
                if (account is not null && ++account.FailedLogins >= 5) (account.FailedLogins, account.LoginLockedUntil) = (0, Now.AddMinutes(15));
                return new LoginResponse { Message = "Adresse e-mail ou mot de passe incorrect." };
            }
            account.FailedLogins = 0;
            if (!account.Verified)
            {
                var pending = _pending.Values.FirstOrDefault(item => item.UserId == account.Id && Now < item.Expires) ?? StartVerification(account);
                return new LoginResponse
                {
                    PendingVerificationId = pending.Id, Email = account.Email,
                    Message = "Vérifie ton adresse e-mail : saisis le code reçu ou demande-en un nouveau.",
                };
            }
            var tokens = Issue(new SignIn(account.Id), account);
            return new LoginResponse
            {
                Success = true, Message = "Connexion réussie.", AccessToken = tokens.AccessToken, RefreshToken = tokens.RefreshToken,
                AccessTokenExpiresAtUnix = tokens.AccessTokenExpiresAtUnix, Username = account.Username, Email = account.Email,
            };
        }
    }

    /// <summary>
    /// Rotation: a refresh token works once. Sent again with the same operation id it gets the same answer while
    /// those tokens are still the newest; any other reuse revokes the whole sign-in.
    /// </summary>
    public RefreshTokenResponse Refresh(RefreshTokenRequest request)
    {
        var hash = Hash(request.RefreshToken);
        lock (_gate)
        {
            if (!_refreshTokens.TryGetValue(hash, out var signIn) || signIn.Revoked) return new RefreshTokenResponse();
            if (signIn.Refresh == hash)
            {
                if (Now >= signIn.RefreshExpires) return new RefreshTokenResponse();
                var response = Issue(signIn, _accounts[signIn.UserId]);
                signIn.Rotations[hash] = (request.OperationId, response);
                return response;
            }
            if (request.OperationId.Length > 0 && signIn.Rotations.TryGetValue(hash, out var done)
                && done.Operation == request.OperationId && Hash(done.Response.RefreshToken) == signIn.Refresh)
            {
                return done.Response;
            }
            Revoke(signIn);
            return new RefreshTokenResponse();
        }
    }

    public void Logout(LogoutRequest request)
    {
        lock (_gate)
        {
            if (_refreshTokens.TryGetValue(Hash(request.RefreshToken), out var signIn)) Revoke(signIn);
        }
    }

    /// <summary>The user an access token belongs to, or null when it is unknown, expired or revoked.</summary>
    public string? Authenticate(string accessToken)
    {
        lock (_gate)
        {
            if (!_accessTokens.TryGetValue(Hash(accessToken), out var entry) || entry.SignIn.Revoked || Now >= entry.Expires) return null;
            var account = _accounts[entry.SignIn.UserId];
            account.LastSeen = Now;
            return account.Id;
        }
    }

    /// <summary>Verified accounts, and those among them seen in the last 5 minutes.</summary>
    public (long Total, long Online) UserCounts()
    {
        lock (_gate)
        {
            var verified = _accounts.Values.Where(item => item.Verified).ToList();
            return (verified.Count, verified.Count(item => Now - item.LastSeen < TimeSpan.FromMinutes(5)));
        }
    }

    /// <summary>Test hook: the last verification code "mailed" to this address, or null.</summary>
    public string? LastVerificationCode(string email)
    {
        lock (_gate) return _lastCodes.GetValueOrDefault(Email(email));
    }

    /// <summary>Test hook: the id of the account with this e-mail, or null.</summary>
    public string? UserIdOf(string email)
    {
        lock (_gate) return _accounts.Values.FirstOrDefault(item => item.Email == Email(email))?.Id;
    }

    /// <summary>Test hook: announces a newer client release to GetStatus and WatchClientReleases.</summary>
    public void PublishClientRelease(string version)
    {
        if (Contracts.Updates.ReleaseVersion.Parse(version) is null) throw new ArgumentException("Three-part version expected.", nameof(version));
        lock (_gate) ClientVersion = version;
        Releases.Publish(version);
    }

    private Account User(string userId) =>
        _accounts.TryGetValue(userId, out var account) ? account : throw Fail(StatusCode.Unauthenticated, "Session expirée : reconnecte-toi.");

    private Account ByEmail(string email) => _accounts.Values.First(item => item.Email == Email(email));

    private bool IsAdmin(Account account) => _adminEmail.Length > 0 && account.Email == _adminEmail && account.Verified;

    private ApplicationRole RoleOf(Account account) => IsAdmin(account) ? ApplicationRole.Admin
        : account.GrantedRole == ApplicationRole.Moderator ? ApplicationRole.Moderator : ApplicationRole.User;

    private bool IsStaff(Account account) => RoleOf(account) != ApplicationRole.User;

    private Pending StartVerification(Account account)
    {
        foreach (var stale in _pending.Values.Where(item => item.UserId == account.Id).ToList()) _pending.Remove(stale.Id);
        var pending = new Pending(Token(), account.Id, Now.AddDays(7));
        _pending[pending.Id] = pending;
        SendCode(pending, account);
        return pending;
    }

    /// <summary>The stand-in of the mail service: the code goes to the console (or the configured writer).</summary>
    private void SendCode(Pending pending, Account account)
    {
        (pending.CodeId, pending.Code) = (Token(), RandomNumberGenerator.GetInt32(1_000_000).ToString("000000"));
        (pending.CodeExpires, pending.NextSend, pending.Tries) = (Now.AddMinutes(15), Now.AddSeconds(60), 5);
        _lastCodes[account.Email] = pending.Code;
        _mail.WriteLine($"[courrier] À {account.Email} : ton code de vérification FenmeNex est {pending.Code} (valable 15 minutes).");
        _mail.Flush();
    }

    private RefreshTokenResponse Issue(SignIn signIn, Account account)
    {
        var (access, refresh) = (Token(), Token());
        foreach (var stale in _accessTokens.Where(pair => Now >= pair.Value.Expires).Select(pair => pair.Key).ToList()) _accessTokens.Remove(stale);
        _accessTokens[Hash(access)] = (signIn, Now.AddMinutes(15));
        (signIn.Refresh, signIn.RefreshExpires) = (Hash(refresh), Now.AddDays(30));
        _refreshTokens[signIn.Refresh] = signIn;
        return new RefreshTokenResponse
        {
            Success = true, AccessToken = access, RefreshToken = refresh, AccessTokenExpiresAtUnix = Now.AddMinutes(15).ToUnixTimeSeconds(),
            Username = account.Username, Email = account.Email,
        };
    }

    private void Revoke(SignIn signIn)
    {
        signIn.Revoked = true;
        foreach (var key in _accessTokens.Where(pair => pair.Value.SignIn == signIn).Select(pair => pair.Key).ToList()) _accessTokens.Remove(key);
    }

    /// <summary>3 to 24 letters, digits, single spaces, '_', '-', '.'; unique whatever the case.</summary>
    private string? UsernameProblem(string username, Account? self) =>
        username.Length is < 3 or > 24 ? "Le pseudo doit contenir entre 3 et 24 caractères."
        : !username.All(c => char.IsLetterOrDigit(c) || c is '_' or '-' or '.' or ' ') || username.Contains("  ")
            ? "Le pseudo ne peut contenir que des lettres, des chiffres, des espaces simples, « _ », « - » et « . »."
        : _accounts.Values.Any(item => item != self && string.Equals(item.Username, username, StringComparison.OrdinalIgnoreCase))
            ? "Ce pseudo est déjà pris." : null;

    private string? EmailProblem(string email, Account? self) =>
        email.Length > 254 || !MailAddress.TryCreate(email, out var address) || address.Address != email || !address.Host.Contains('.')
            ? "Entre une adresse e-mail valide."
            : _accounts.Values.Any(item => item != self && item.Email == email) ? "Cette adresse e-mail est déjà utilisée." : null;

    private static bool PasswordMatches(Account account, string password) =>
        CryptographicOperations.FixedTimeEquals(HashPassword(password, account.PasswordSalt), account.PasswordHash);

    private static byte[] HashPassword(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);

    private static string Email(string? email) => (email ?? "").Trim().ToLowerInvariant();

    private static string Token() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    private static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));

    private static ByteString Bytes(byte[] value) => ByteString.CopyFrom(value);

    internal static RpcException Fail(StatusCode code, string message) => new(new Status(code, message));
}
