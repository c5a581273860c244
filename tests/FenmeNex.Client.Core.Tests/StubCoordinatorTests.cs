/*
 * Exercises PaddockAccessCoordinator and IdentitySyncCoordinator over gRPC against the shared
 * StubHost fixture, acting as members and as an administrator. Members unlock the paddock, are
 * banned, lose their session or their sign-in, and rename, while the tests watch the coordinator's
 * State and its StateChanged, SessionEnded and IdentitiesChanged events. Every wait is bounded by
 * Patience, so a missing event fails the test instead of hanging it.
 */
using System.Threading.Channels;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Auth;
using FenmeNex.Contracts.Paddock;
using FenmeNex.Contracts.Profile;
using FenmeNex.Tests;

namespace FenmeNex.Client.Core.Tests;

/// <summary>PaddockAccessCoordinator and IdentitySyncCoordinator against the server stand-in.</summary>
public sealed class StubCoordinatorTests(StubHost stub) : IClassFixture<StubHost>
{
    /// <summary>
    /// The code the paddock is opened with; the wrong-code test compares against a different
    /// string.
    /// </summary>
    private const string Code = "grille-2026";
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Each access builds a new client over the administrator's channel.
    /// </summary>
    private PaddockService.PaddockServiceClient Admin => new(stub.Admin.Channel);

    [Fact]
    public async Task Unlock_WithTheSessionCode_GrantsAccess()
    {
        await stub.OpenPaddockAsync(Code);
        var member = await stub.MemberAsync();
        using var paddock = new PaddockAccessCoordinator(new PaddockService.PaddockServiceClient(member.Channel));
        // The watcher is attached before UnlockAsync, so the StateChanged that grants access
        // cannot be missed.
        var granted = Next<PaddockState>(handler => paddock.StateChanged += handler, state => state.AccessGranted);

        var response = await paddock.UnlockAsync(Code);

        Assert.True(response.Success, response.Message);
        // The event carries the coordinator's own State object, not a copy.
        Assert.Same(paddock.State, await granted.WaitAsync(Patience));
        Assert.Equal(member.Id, paddock.State.CurrentUserId);
    }

    [Fact]
    public async Task Unlock_WithAWrongCode_KeepsThePaddockClosed()
    {
        await stub.OpenPaddockAsync(Code);
        using var paddock = new PaddockAccessCoordinator(new PaddockService.PaddockServiceClient((await stub.MemberAsync()).Channel));

        var response = await paddock.UnlockAsync("pas-le-bon");

        Assert.Equal((false, "Code invalide."), (response.Success, response.Message));
        // A refused code leaves the state equal to a newly constructed PaddockState.
        Assert.Equal(new PaddockState(), paddock.State);
    }

    [Fact]
    public async Task Unlock_WhenTheServerIsUnreachable_SaysSo()
    {
        // An unreachable address yields a failed response with a retry message rather than an
        // exception.
        using var paddock = new PaddockAccessCoordinator(
            new PaddockService.PaddockServiceClient(stub.Channel(address: StubHost.UnreachableAddress())));

        var response = await paddock.UnlockAsync(Code);

        Assert.Equal((false, "Connexion indisponible. Réessaie dans un instant."), (response.Success, response.Message));
    }

    [Fact]
    public async Task Ban_ShowsTheMemberBanned()
    {
        var (member, paddock, _) = await stub.InsideAsync(Code);
        // The discard using disposes the coordinator returned in the tuple when the test ends.
        using var _ = paddock;
        var banned = Next<PaddockState>(handler => paddock.StateChanged += handler, state => state.Banned);

        var sanction = await Admin.ModerateChatAsync(new ModerateChatRequest
        {
            Action = ChatModerationAction.Ban, TargetUserId = member.Id, DurationMinutes = 60, Reason = "spam",
        });

        Assert.True(sanction.Success, sanction.Message);
        var state = await banned.WaitAsync(Patience);
        // The ban revokes access but keeps the user id, and carries the reason and duration chosen
        // by the administrator.
        Assert.Equal((false, "spam", 60, member.Id), (state.AccessGranted, state.BanReason, state.BanDurationMinutes, state.CurrentUserId));
    }

    [Fact]
    public async Task EndSession_RaisesSessionEndedAndResetsTheState()
    {
        var (_, paddock, _) = await stub.InsideAsync(Code);
        using var _ = paddock;
        // Continuations run asynchronously, so the test does not resume inline on the thread that
        // raised SessionEnded.
        var ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        paddock.SessionEnded += (_, _) => ended.TrySetResult();

        Assert.True((await Admin.EndSessionAsync(new EndPaddockSessionRequest())).Success);

        await ended.Task.WaitAsync(Patience);
        Assert.Equal(new PaddockState(), paddock.State);
    }

    [Fact]
    public async Task RefreshAccess_AfterTheSignInIsRevoked_ForgetsTheAccess()
    {
        var (member, paddock) = await stub.UnlockedAsync(Code);
        using var _ = paddock;
        // Logging out with the member's refresh token revokes the sign-in, after which
        // RefreshAccessAsync returns an empty state.
        await new AuthService.AuthServiceClient(stub.Channel()).LogoutAsync(new LogoutRequest { RefreshToken = member.RefreshToken });

        Assert.Equal(new PaddockState(), await paddock.RefreshAccessAsync());
    }

    [Fact]
    public async Task UsernameChange_ReachesIdentitiesChanged()
    {
        var (watcher, other) = (await stub.MemberAsync(), await stub.MemberAsync());
        using var paddock = new PaddockAccessCoordinator(new PaddockService.PaddockServiceClient(watcher.Channel));
        using var sync = new IdentitySyncCoordinator(new ProfileService.ProfileServiceClient(watcher.Channel), paddock);
        var changes = Channel.CreateUnbounded<IReadOnlyCollection<string>>();
        // Each batch of ids is written to an unbounded channel, so the reads below receive the
        // batches in the order they were raised.
        paddock.IdentitiesChanged += ids => changes.Writer.TryWrite(ids);

        sync.Start();
        // The stream opens with a reset: the paddock access is read again before the displays are told.
        Assert.Empty(await changes.Reader.ReadAsync().AsTask().WaitAsync(Patience));
        Assert.Equal(watcher.Id, paddock.State.CurrentUserId);
        var renamed = await new ProfileService.ProfileServiceClient(other.Channel)
            .SetUsernameAsync(new SetUsernameRequest { Username = other.Username + "x" });

        Assert.True(renamed.Success, renamed.Message);
        // Only the renamed member's id is reported.
        Assert.Equal(new[] { other.Id }, await changes.Reader.ReadAsync().AsTask().WaitAsync(Patience));
    }

    /// <summary>
    /// Completes with the first event value that matches; later matches are ignored by
    /// TrySetResult, and the handler stays subscribed.
    /// </summary>
    private static Task<T> Next<T>(Action<EventHandler<T>> subscribe, Func<T, bool> match)
    {
        var seen = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        subscribe((_, value) => { if (match(value)) seen.TrySetResult(value); });
        return seen.Task;
    }
}
