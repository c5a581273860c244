using FenmeNex.Client.Services;
using FenmeNex.Contracts.Auth;
using FenmeNex.Contracts.Profile;
using FenmeNex.Tests;
using Grpc.Core;

namespace FenmeNex.Client.Tests;

/// <summary>
/// AuthSessionManager against the stand-in, wired as App wires it, for the steps of J1–J4 that don't reach
/// SecureTokenStorage's DPAPI (Windows only): a signed-in session or a pending verification is saved through it.
/// </summary>
[Collection(StubCollection.Name)]
public sealed class AuthSessionTests(StubHost stub)
{
    /// <summary>
    /// Login, registration and verification share this message; managing the verification has its
    /// own.
    /// </summary>
    private const string Unavailable = "Serveur indisponible. Vérifie ta connexion puis réessaie.";

    /// <summary>
    /// The token source yields null, so these calls carry no token.
    /// </summary>
    private static AuthSessionManager Manager(string address) => new(
        new AuthService.AuthServiceClient(new GrpcChannelProvider(address, () => Task.FromResult<string?>(null)).Calls),
        new SecureTokenStorage());

    [Fact]
    public async Task VerifyEmail_RelaysAWrongCode_ThenVerifiesTheAccount()
    {
        var (email, registered) = await stub.RegisterAsync("nouveau");
        var code = stub.Store.LastVerificationCode(email)!;
        var manager = Manager(stub.Address);

        // The wrong code is chosen to differ from the real one, whatever that is.
        var wrong = await manager.VerifyEmailAsync(registered.VerificationId, code == "000000" ? "111111" : "000000");
        var right = await manager.VerifyEmailAsync(registered.VerificationId, code);

        // One wrong try leaves 4 in the server's message, and the right code afterwards still
        // verifies.
        Assert.Equal((false, "Code incorrect. Il te reste 4 essai(s)."), wrong);
        Assert.Equal((true, "Adresse vérifiée : tu peux te connecter."), right);
    }

    [Fact]
    public async Task Login_WithAWrongPassword_ReturnsTheServerMessage()
    {
        var member = await stub.MemberAsync();
        var manager = Manager(stub.Address);

        Assert.Equal((false, "Adresse e-mail ou mot de passe incorrect."), await manager.LoginAsync(member.Email, "pas-le-mot-de-passe"));
        Assert.False(manager.IsAuthenticated);
    }

    [Fact]
    public async Task Register_RefusedByTheServer_ReturnsItsMessage()
    {
        var member = await stub.MemberAsync();

        // An address already in use is refused with the server's message and an empty third
        // element.
        var result = await Manager(stub.Address).RegisterAsync("Doublon", member.Email, StubHost.Password);

        Assert.Equal((false, "Cette adresse e-mail est déjà utilisée.", ""), result);
    }

    [Fact]
    public async Task ServerUnreachable_EveryStepSaysSo()
    {
        var manager = Manager(StubHost.UnreachableAddress());

        // An unreachable address turns every step into the unavailable message rather than an
        // exception.
        Assert.Equal((false, Unavailable), await manager.LoginAsync("pilote@fenmenex.test", StubHost.Password));
        Assert.Equal((false, Unavailable, ""), await manager.RegisterAsync("Pilote", "pilote@fenmenex.test", StubHost.Password));
        Assert.Equal((false, Unavailable), await manager.VerifyEmailAsync("id", "123456"));
        Assert.Equal("Serveur indisponible. Réessaie dans un instant.", (await manager.ManageVerificationAsync(resend: true)).Message);
    }

    [Fact]
    public async Task NoSavedSession_NothingToRestoreAndNoToken()
    {
        var manager = Manager(stub.Address);
        var profile = new ProfileService.ProfileServiceClient(
            new GrpcChannelProvider(stub.Address, () => manager.GetValidAccessTokenAsync()).Calls);

        // With nothing saved, restoring fails and no token is issued. The server then refuses the
        // profile call, and logging out still works.
        Assert.False(await manager.TryRestoreSessionAsync());
        Assert.Null(await manager.GetValidAccessTokenAsync());
        var refused = await Assert.ThrowsAsync<RpcException>(() => profile.GetProfileAsync(new GetProfileRequest()).ResponseAsync);
        Assert.Equal(StatusCode.Unauthenticated, refused.StatusCode);
        await manager.LogoutAsync();
        Assert.False(manager.IsAuthenticated);
    }
}
