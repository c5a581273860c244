using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace FenmeNex.Server.Stub;

/// <summary>The TLS certificate the stand-in serves, the PEM files it lives in, and its public-key pin.</summary>
public sealed record StubTls(X509Certificate2 Certificate, string CertificatePath, string KeyPath, string PublicKeyPin);

/// <summary>
/// A self-signed certificate for localhost, 127.0.0.1 and ::1, written as PEM (fenmenex-stub.pem, and its key
/// fenmenex-stub.key) and reused on the next start so that a client which trusts it keeps trusting it.
/// </summary>
public static class StubCertificate
{
    public const string CertificateFile = "fenmenex-stub.pem", KeyFile = "fenmenex-stub.key";

    public static string DefaultDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "FenmeNex", "stub-certs");

    public static StubTls LoadOrCreate(string? directory)
    {
        directory = string.IsNullOrWhiteSpace(directory) ? DefaultDirectory : Path.GetFullPath(directory);
        Directory.CreateDirectory(directory);
        var certificatePath = Path.Combine(directory, CertificateFile);
        var keyPath = Path.Combine(directory, KeyFile);
        var certificate = TryLoad(certificatePath, keyPath) ?? Create(certificatePath, keyPath);
        // Windows' TLS stack needs a key it can find again, which a PEM-loaded key is not: go through PKCS#12.
        var served = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
        var pin = Convert.ToHexString(SHA256.HashData(certificate.GetPublicKey()));
        return new StubTls(served, certificatePath, keyPath, pin);
    }

    private static X509Certificate2? TryLoad(string certificatePath, string keyPath)
    {
        if (!File.Exists(certificatePath) || !File.Exists(keyPath)) return null;
        try
        {
            var certificate = X509Certificate2.CreateFromPemFile(certificatePath, keyPath);
            return certificate.NotAfter > DateTime.Now.AddDays(7) && certificate.MatchesHostname("localhost")
                && certificate.MatchesHostname("127.0.0.1") ? certificate : null;
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    private static X509Certificate2 Create(string certificatePath, string keyPath)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=FenmeNex stub (localhost), O=FenmeNex", key, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        names.AddIpAddress(IPAddress.IPv6Loopback);
        request.CertificateExtensions.Add(names.Build());
        var now = DateTimeOffset.UtcNow;
        var certificate = request.CreateSelfSigned(now.AddDays(-1), now.AddYears(2));
        var (certificatePem, keyPem) = (certificate.ExportCertificatePem(), key.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(certificatePath, certificatePem + "\n");
        File.WriteAllText(keyPath, keyPem + "\n");
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(keyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        return X509Certificate2.CreateFromPem(certificatePem, keyPem);
    }
}
