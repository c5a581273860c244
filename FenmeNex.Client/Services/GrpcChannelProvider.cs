/*
 * Builds one HTTPS gRPC channel to the configured server and adds a bearer token to each call. The
 * static PinnedPublicKeySha256 must be set before construction for any non-loopback address. When
 * a pin is set, the server certificate must pass normal validation and the SHA-256 of its public
 * key must match the pin. The token is fetched from the supplied provider on every call.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;

namespace FenmeNex.Client.Services;

public sealed class GrpcChannelProvider : IDisposable
{
    private readonly GrpcChannel _channel;

    public static string? PinnedPublicKeySha256 { get; set; }

    public GrpcChannelProvider(string serverAddress, Func<Task<string?>> accessTokenProvider)
    {
        if (!Uri.TryCreate(serverAddress, UriKind.Absolute, out var endpoint) ||
            !string.Equals(endpoint.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("FenmeNex refuses non-HTTPS server connections.");
        }
        // Loopback hosts may connect without a pin; every other host needs one.
        if (!endpoint.IsLoopback && string.IsNullOrWhiteSpace(PinnedPublicKeySha256))
        {
            throw new InvalidOperationException("A TLS public-key pin is mandatory for a production server connection.");
        }
        var handler = new HttpClientHandler
        {
            AllowAutoRedirect = false,
            UseCookies = false
        };
        // The pin is read once here, so later changes to the static property affect only providers
        // built afterwards.
        var publicKeyPin = PinnedPublicKeySha256;
        if (publicKeyPin is not null)
        {
            handler.ServerCertificateCustomValidationCallback = (_, cert, _, sslErrors) =>
            {
                if (sslErrors != System.Net.Security.SslPolicyErrors.None || cert is null)
                    return false;
                using var sha256 = System.Security.Cryptography.SHA256.Create();
                // The hash covers the bytes returned by GetPublicKey and is compared to the pin as
                // hex, ignoring case.
                var publicKey = cert.GetPublicKey();
                return string.Equals(
                    Convert.ToHexString(sha256.ComputeHash(publicKey)),
                    publicKeyPin,
                    StringComparison.OrdinalIgnoreCase);
            };
        }
        var tokenCredentials = CallCredentials.FromInterceptor(async (_, metadata) =>
        {
            var accessToken = await accessTokenProvider();
            // A null token sends the call without an Authorization header.
            if (accessToken is not null)
            {
                metadata.Add("Authorization", $"Bearer {accessToken}");
            }
        });

        _channel = GrpcChannel.ForAddress(serverAddress, new GrpcChannelOptions
        {
            HttpHandler = handler,
            Credentials = ChannelCredentials.Create(new SslCredentials(), tokenCredentials)
        });
    }

    public GrpcChannel Channel => _channel;

    /// <summary>
    /// Each read creates a new intercepted invoker over the same channel.
    /// </summary>
    public CallInvoker Calls => _channel.Intercept(new UnaryDeadlineInterceptor());

    public void Dispose()
    {
        _channel.Dispose();
    }
}
