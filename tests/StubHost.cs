using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Auth;
using FenmeNex.Contracts.Paddock;
using FenmeNex.Server.Stub;
using FenmeNex.Server.Stub.State;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Builder;

namespace FenmeNex.Tests;

/// <summary>An account signed in through the contract client, with a channel that sends its access token.</summary>
public sealed record Member(string Id, string Email, string Username, string AccessToken, string RefreshToken, GrpcChannel Channel);

/// <summary>
/// The server stand-in hosted in-process on a free loopback port (shared by the tests of a class or collection).
/// Its certificate, kept in a stable temporary folder, is added to the current user's Root store, which .NET's
/// chain validation reads on Linux too: clients trust it as they would the real server's (on Windows the first
/// addition asks for a confirmation).
/// </summary>
public sealed class StubHost : IAsyncLifetime
{
    public const string AdminEmail = "admin@fenmenex.test", Password = "motdepasse-1";
    private readonly List<GrpcChannel> _channels = [];
    private int _accounts;
    private WebApplication? _app;

    public StubStore Store => _app!.GetStubStore();
    public string PublicKeyPin => _app!.GetStubCertificate().PublicKeyPin;
    public string Address { get; private set; } = "";
    public Member Admin { get; private set; } = null!;
    /// <summary>The stand-in's clock (its race and its rules).</summary>
    public TimeProvider Time { get; init; } = TimeProvider.System;

    public async Task InitializeAsync()
    {
        // One certificate for all the test projects (they run in parallel): made and trusted under a file lock.
        var directory = Path.Combine(Path.GetTempPath(), "fenmenex-test-certs");
        Directory.CreateDirectory(directory);
        using (await LockAsync(Path.Combine(directory, ".lock")))
        {
            // Port 0 lets the system choose a free port. Sent mail is discarded, and verification
            // codes are read from the store instead.
            _app = StubServer.Build(new StubOptions { AdminEmail = AdminEmail, Port = 0, Mail = TextWriter.Null, CertificateDirectory = directory, Time = Time });
            Trust(_app.GetStubCertificate().Certificate);
        }
        // The server starts outside the lock, so other projects wait only for the certificate
        // step.
        await _app.StartAsync();
        Address = _app.GetStubAddress().GetLeftPart(UriPartial.Authority);
        Admin = await MemberAsync("admin", AdminEmail);
    }

    private static void Trust(X509Certificate2 certificate)
    {
        using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        root.Open(OpenFlags.ReadWrite);
        foreach (var earlier in root.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, certificate.Subject, false))
        {
            // OpenSSL picks a trusted root by its name: an earlier stub certificate would hide this one.
            if (earlier.Thumbprint != certificate.Thumbprint && !OperatingSystem.IsWindows()) root.Remove(earlier);
        }
        // The certificate is added only when its thumbprint is absent, so repeated runs reuse the
        // existing entry.
        if (root.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
        {
            // This adds a copy built from the raw bytes, which carry the public certificate only.
            root.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        }
    }

    private static async Task<FileStream> LockAsync(string path)
    {
        // Retries every 50 ms. Once 60 000 ms have been waited, the filter no longer matches and
        // the IOException escapes.
        for (var waited = 0; ; waited += 50)
        {
            try
            {
                // Exclusive sharing makes the open file a lock across processes, released when the
                // returned stream is disposed.
                return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (waited < 60_000)
            {
                await Task.Delay(50);
            }
        }
    }

    /// <summary>An https address on loopback where nothing listens.</summary>
    public static string UnreachableAddress()
    {
        // Port 0 takes a free port, and stopping the listener leaves nothing there to accept
        // connections.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"https://127.0.0.1:{port}";
    }

    public GrpcChannel Channel(string? accessToken = null, string? address = null)
    {
        // The header is added per call and only with a token; without one the channel calls
        // anonymously.
        var bearer = CallCredentials.FromInterceptor((_, metadata) =>
        {
            if (accessToken is not null) metadata.Add("Authorization", $"Bearer {accessToken}");
            return Task.CompletedTask;
        });
        var channel = GrpcChannel.ForAddress(address ?? Address,
            new GrpcChannelOptions { Credentials = ChannelCredentials.Create(new SslCredentials(), bearer) });
        // Tests may create channels concurrently. Every channel is kept here so it is disposed
        // with the host.
        lock (_channels) _channels.Add(channel);
        return channel;
    }

    /// <summary>Registers an account (not verified yet); the code is in Store.LastVerificationCode(email).</summary>
    public async Task<(string Email, RegisterResponse Registered)> RegisterAsync(string prefix, string? email = null)
    {
        // The shared counter keeps usernames unique across parallel tests, e.g. "pilote1",
        // "pilote2".
        var username = $"{prefix}{Interlocked.Increment(ref _accounts)}";
        email ??= $"{username}@fenmenex.test";
        var registered = await new AuthService.AuthServiceClient(Channel())
            .RegisterAsync(new RegisterRequest { Username = username, Email = email, Password = Password });
        Assert.True(registered.Success, registered.Message);
        return (email, registered);
    }

    /// <summary>Registers, verifies and signs in an account.</summary>
    public async Task<Member> MemberAsync(string prefix = "pilote", string? email = null)
    {
        var auth = new AuthService.AuthServiceClient(Channel());
        (email, var registered) = await RegisterAsync(prefix, email);
        var verified = await auth.VerifyEmailAsync(new VerifyEmailRequest
        {
            VerificationId = registered.VerificationId, Code = Store.LastVerificationCode(email)!,
        });
        Assert.True(verified.Success, verified.Message);
        var login = await auth.LoginAsync(new LoginRequest { Email = email, Password = Password });
        Assert.True(login.Success, login.Message);
        return new Member(Store.UserIdOf(email)!, email, login.Username, login.AccessToken, login.RefreshToken,
            Channel(login.AccessToken));
    }

    /// <summary>Opens a fresh paddock session (ending any open one) with this access code.</summary>
    public async Task OpenPaddockAsync(string code)
    {
        var admin = new PaddockService.PaddockServiceClient(Admin.Channel);
        // The result is not checked, since there may be no open session to end.
        await admin.EndSessionAsync(new EndPaddockSessionRequest());
        var created = await admin.CreateSessionAsync(new CreatePaddockSessionRequest { AccessCode = code });
        Assert.True(created.Success, created.Message);
    }

    /// <summary>A new member who unlocked a fresh session opened with this code.</summary>
    public async Task<(Member Member, PaddockAccessCoordinator Paddock)> UnlockedAsync(string code)
    {
        await OpenPaddockAsync(code);
        var member = await MemberAsync();
        var paddock = new PaddockAccessCoordinator(new PaddockService.PaddockServiceClient(member.Channel));
        Assert.True((await paddock.UnlockAsync(code)).Success);
        return (member, paddock);
    }

    /// <summary>Unlocked, with the event stream (opened in the background) known to be open: a chat message
    /// of the member's own (returned) has come back through it.</summary>
    public async Task<(Member Member, PaddockAccessCoordinator Paddock, ChatMessage Echo)> InsideAsync(string code)
    {
        var (member, paddock) = await UnlockedAsync(code);
        // Each attempt sends a new message and waits 1.1 s for its echo, so about five and a half
        // seconds pass before the timeout is thrown.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            var echo = new TaskCompletionSource<ChatMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            paddock.EventReceived += (_, item) =>
            {
                if (item.Type == PaddockEventType.ChatMessageCreated && item.ChatMessage.UserId == member.Id) echo.TrySetResult(item.ChatMessage);
            };
            await paddock.Client.SendMessageAsync(new SendMessageRequest { Body = "Salut le paddock" });
            if (await Task.WhenAny(echo.Task, Task.Delay(1100)) == echo.Task) return (member, paddock, await echo.Task);
        }
        throw new TimeoutException("The paddock event stream did not open.");
    }

    public async Task DisposeAsync()
    {
        // Channels are disposed before the server stops.
        lock (_channels) _channels.ForEach(channel => channel.Dispose());
        // _app stays null when InitializeAsync failed before the server was built.
        if (_app is null) return;
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
