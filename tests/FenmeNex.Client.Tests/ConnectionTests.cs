/*
 * Checks GrpcChannelProvider and ServerStatusProbe over real gRPC calls to the shared StubHost:
 * relayed status figures, an unreachable server, refusal of plain HTTP and unpinned remote hosts,
 * public-key pinning, and bearer tokens read at each call.
 */
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Profile;
using FenmeNex.Contracts.System;
using FenmeNex.Tests;
using Grpc.Core;

namespace FenmeNex.Client.Tests;

/// <summary>The tests of this project share one stand-in and run one at a time (the certificate pin is static).</summary>
[CollectionDefinition(Name)]
public sealed class StubCollection : ICollectionFixture<StubHost>
{
    /// <summary>
    /// The name ties this definition to the Collection attribute on the test classes.
    /// </summary>
    public const string Name = "stub";
}

/// <summary>GrpcChannelProvider and ServerStatusProbe, wired as App wires them, against the stand-in.</summary>
[Collection(StubCollection.Name)]
public sealed class ConnectionTests(StubHost stub)
{
    /// <summary>
    /// A token source that returns null makes calls without credentials, enough for status
    /// requests.
    /// </summary>
    private static ServerStatusProbe Probe(string address) =>
        new(new SystemService.SystemServiceClient(new GrpcChannelProvider(address, () => Task.FromResult<string?>(null)).Calls));

    [Fact]
    public async Task StatusProbe_RelaysTheServerFiguresAndRelease()
    {
        // Published so that the status reply's ClientVersion can be compared against it.
        stub.Store.PublishClientRelease("99.0.0");

        var status = await Probe(stub.Address).GetStatusAsync();

        Assert.NotNull(status);
        Assert.Equal((true, "99.0.0", stub.Store.UserCounts()), (status.Ready, status.ClientVersion, (status.TotalUsers, status.OnlineUsers)));
    }

    [Fact]
    public async Task StatusProbe_ServerUnreachable_ReportsItUnavailable() =>
        Assert.False(await Probe(StubHost.UnreachableAddress()).IsAvailableAsync());

    [Fact]
    public void ChannelProvider_RefusesPlainHttpAndUnpinnedRemoteServers()
    {
        // The same address over http: is refused, as is a remote https host while no pin is set.
        Assert.Throws<InvalidOperationException>(() => new GrpcChannelProvider(stub.Address.Replace("https:", "http:"), () => Task.FromResult<string?>(null)));
        Assert.Throws<InvalidOperationException>(() => new GrpcChannelProvider("https://fenmenex.example", () => Task.FromResult<string?>(null)));
    }

    [Fact]
    public async Task ChannelProvider_WithAPin_AcceptsOnlyThatPublicKey()
    {
        try
        {
            // Both probes are built before any call and then behave differently, so the pin in
            // force when the provider is built is the one it applies.
            GrpcChannelProvider.PinnedPublicKeySha256 = stub.PublicKeyPin;
            var pinned = Probe(stub.Address);
            GrpcChannelProvider.PinnedPublicKeySha256 = new string('0', 64);
            var otherPin = Probe(stub.Address);

            Assert.True(await pinned.IsAvailableAsync());
            Assert.False(await otherPin.IsAvailableAsync());
        }
        finally
        {
            // Cleared in finally so later tests in the collection do not inherit a pin.
            GrpcChannelProvider.PinnedPublicKeySha256 = null;
        }
    }

    [Fact]
    public async Task ChannelProvider_AuthenticatesCallsWithTheTokenItIsGiven()
    {
        var member = await stub.MemberAsync();
        // The lambda captures this variable, so setting it after the client is built changes what
        // the next call sends.
        string? token = null;
        var profile = new ProfileService.ProfileServiceClient(new GrpcChannelProvider(stub.Address, () => Task.FromResult(token)).Calls);

        var refused = await Assert.ThrowsAsync<RpcException>(() => profile.GetProfileAsync(new GetProfileRequest()).ResponseAsync);
        token = member.AccessToken;
        var response = await profile.GetProfileAsync(new GetProfileRequest());

        Assert.Equal(StatusCode.Unauthenticated, refused.StatusCode);
        Assert.Equal(member.Username, response.Username);
    }
}
