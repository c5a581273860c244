using System.Security.Cryptography;
using System.Text;

namespace FenmeNex.Client.Services;

/// <summary>
/// One secret in one file under %LOCALAPPDATA%\FenmeNex, encrypted for the current Windows user (DPAPI).
/// </summary>
public sealed class SecureTokenStorage
{
    /// <summary>
    /// The fixed entropy is part of every encryption. Changing it makes all existing files
    /// undecryptable, and TryLoad then returns null.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("FenmeNex.SecureTokenStorage");
    private readonly string _path;

    /// <summary>
    /// The session's refresh token.
    /// </summary>
    public SecureTokenStorage() : this("session.token")
    {
    }

    /// <summary>
    /// All instances share one folder, and each file name holds exactly one secret, which is
    /// overwritten on every Save.
    /// </summary>
    private SecureTokenStorage(string fileName) => _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenmeNex", fileName);

    /// <summary>
    /// The operation id of a refresh that may have been interrupted.
    /// </summary>
    public static SecureTokenStorage ForPendingRefresh() => new("pending-refresh.token");

    /// <summary>
    /// The handle of an email verification still to be completed.
    /// </summary>
    public static SecureTokenStorage ForPendingVerification() => new("pending-verification.token");

    /// <summary>
    /// Null when the file is absent, unreadable, or not decryptable by this Windows user. Any other
    /// exception propagates.
    /// </summary>
    public string? TryLoad()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return null;
            }
            var secret = ProtectedData.Unprotect(File.ReadAllBytes(_path), Entropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(secret);
        }
        catch (Exception exception) when (
            exception is CryptographicException ||
            exception is IOException ||
            exception is UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Exceptions propagate to the caller, unlike TryLoad and Clear.
    /// </summary>
    public void Save(string secret)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // Writing to a side file and then moving it over the target means a failed write leaves
        // the previous secret intact.
        var tempPath = _path + ".tmp";
        File.WriteAllBytes(tempPath, ProtectedData.Protect(Encoding.UTF8.GetBytes(secret), Entropy, DataProtectionScope.CurrentUser));
        File.Move(tempPath, _path, overwrite: true);
    }

    /// <summary>
    /// Deleting an absent file does not throw. Locked or denied deletions are ignored, which leaves
    /// the file in place.
    /// </summary>
    public void Clear()
    {
        try
        {
            File.Delete(_path);
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
        {
        }
    }
}
