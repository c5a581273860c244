using FenmeNex.Contracts.Administration;
using FenmeNex.Contracts.Auth;
using FenmeNex.Contracts.Championship;
using FenmeNex.Contracts.Experience;
using FenmeNex.Contracts.Profile;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Support;
using FenmeNex.Contracts.System;
using FenmeNex.Contracts.Timing;
using FenmeNex.Contracts.Updates;
using FenmeNex.Server.Stub.Race;
using FenmeNex.Server.Stub.State;
using Grpc.Core;

namespace FenmeNex.Server.Stub.Services;

// The gRPC services the client calls (the paddock's are in PaddockGrpcService); the rules live in StubStore,
// the race in RaceClock and RaceStreams.

/// <summary>Accounts, verification codes and sign-ins (no access token needed).</summary>
public sealed class AuthGrpcService(StubStore store) : AuthService.AuthServiceBase
{
    public override Task<RegisterResponse> Register(RegisterRequest request, ServerCallContext context) => Ok(store.Register(request));

    public override Task<VerifyEmailResponse> VerifyEmail(VerifyEmailRequest request, ServerCallContext context) => Ok(store.VerifyEmail(request));

    public override Task<PendingVerificationResponse> ManageVerification(ManageVerificationRequest request, ServerCallContext context) =>
        Ok(store.ManageVerification(request));

    public override Task<LoginResponse> Login(LoginRequest request, ServerCallContext context) => Ok(store.Login(request));

    public override Task<RefreshTokenResponse> RefreshToken(RefreshTokenRequest request, ServerCallContext context) => Ok(store.Refresh(request));

    public override Task<LogoutResponse> Logout(LogoutRequest request, ServerCallContext context)
    {
        store.Logout(request);
        return Ok(new LogoutResponse { Success = true });
    }

    internal static Task<T> Ok<T>(T value) => Task.FromResult(value);
}

/// <summary>Server figures (no access token needed) and announcements of client releases.</summary>
public sealed class SystemGrpcService(StubStore store) : SystemService.SystemServiceBase
{
    public override Task<SystemStatusResponse> GetStatus(SystemStatusRequest request, ServerCallContext context)
    {
        var (total, online) = store.UserCounts();
        return Task.FromResult(new SystemStatusResponse { ClientVersion = store.ClientVersion, Ready = true, TotalUsers = total, OnlineUsers = online });
    }

    public override async Task WatchClientReleases(WatchClientReleasesRequest request, IServerStreamWriter<ClientRelease> responseStream,
        ServerCallContext context)
    {
        using var subscription = store.Releases.Subscribe();
        await responseStream.WriteAsync(new ClientRelease { Version = store.ClientVersion }, context.CancellationToken);
        await foreach (var version in subscription.Reader.ReadAllAsync(context.CancellationToken))
        {
            await responseStream.WriteAsync(new ClientRelease { Version = version }, context.CancellationToken);
        }
    }
}

public sealed class SessionGrpcService(RaceStreams race) : SessionService.SessionServiceBase
{
    public override Task<SessionInfo> GetSessionInfo(SessionRequest request, ServerCallContext context) => Task.FromResult(race.Info());

    public override Task<DriverList> GetDrivers(SessionRequest request, ServerCallContext context) => Task.FromResult(race.Drivers());

    public override Task<TrackLayout> GetTrackLayout(SessionRequest request, ServerCallContext context) => Task.FromResult(race.Layout());
}

/// <summary>Live timing of the simulated race; open streams are counted for the "full-grid" easter egg.</summary>
public sealed class TimingGrpcService(RaceStreams race, StubStore store) : TimingService.TimingServiceBase
{
    public override async Task StreamTiming(SessionRequest request, IServerStreamWriter<TimingUpdate> responseStream, ServerCallContext context)
    {
        using var open = store.TrackStream(context.User(), "timing");
        await race.Timing(responseStream, context);
    }

    public override async Task StreamPositions(SessionRequest request, IServerStreamWriter<PositionUpdate> responseStream, ServerCallContext context)
    {
        using var open = store.TrackStream(context.User(), "positions");
        await race.Positions(responseStream, context);
    }

    public override async Task StreamPitStops(SessionRequest request, IServerStreamWriter<PitStopEvent> responseStream, ServerCallContext context)
    {
        using var open = store.TrackStream(context.User(), "pitstops");
        await race.PitStops(responseStream, context);
    }

    public override Task StreamDriverTelemetry(SessionRequest request, IServerStreamWriter<DriverTelemetryUpdate> responseStream,
        ServerCallContext context) => race.Telemetry(responseStream, context);

    public override Task StreamRaceControl(SessionRequest request, IServerStreamWriter<RaceControlMessage> responseStream,
        ServerCallContext context) => race.Flags(responseStream, context);

    public override async Task StreamRaceControlFeed(SessionRequest request, IServerStreamWriter<RaceControlFeedItem> responseStream,
        ServerCallContext context)
    {
        using var open = store.TrackStream(context.User(), "feed");
        await race.Feed(responseStream, context);
    }

    public override Task<RadioClipResponse> GetRadioClip(RadioClipRequest request, ServerCallContext context) =>
        Task.FromResult(race.Radio(request.ClipId));
}

public sealed class ChampionshipGrpcService(RaceClock race) : ChampionshipService.ChampionshipServiceBase
{
    public override Task<ChampionshipSnapshot> GetCurrentStandings(ChampionshipRequest request, ServerCallContext context) =>
        Task.FromResult(race.Standings());
}

public sealed class ProfileGrpcService(StubStore store) : ProfileService.ProfileServiceBase
{
    public override Task<ProfileResponse> GetProfile(GetProfileRequest request, ServerCallContext context) =>
        Task.FromResult(store.GetProfile(context.User()));

    public override Task<ProfileResponse> SetAvatar(SetAvatarRequest request, ServerCallContext context) =>
        Task.FromResult(store.SetAvatar(context.User(), request));

    public override Task<ProfileResponse> SetUsername(SetUsernameRequest request, ServerCallContext context) =>
        Task.FromResult(store.SetUsername(context.User(), request));

    public override Task<IdentityList> GetIdentities(IdentityRequest request, ServerCallContext context) =>
        Task.FromResult(store.GetIdentities(request));

    /// <summary>Starts with a reset (anything may have changed while disconnected), then the ids that change.</summary>
    public override async Task WatchIdentities(GetProfileRequest request, IServerStreamWriter<IdentityChange> responseStream,
        ServerCallContext context)
    {
        using var subscription = store.Identities.Subscribe();
        await responseStream.WriteAsync(new IdentityChange { Reset = true }, context.CancellationToken);
        await foreach (var change in subscription.Reader.ReadAllAsync(context.CancellationToken))
        {
            await responseStream.WriteAsync(change, context.CancellationToken);
        }
    }
}

public sealed class ExperienceGrpcService(StubStore store) : ExperienceService.ExperienceServiceBase
{
    public override Task<ExperienceProgress> GetProgress(ProgressRequest request, ServerCallContext context) =>
        Task.FromResult(store.GetProgress(context.User()));

    public override Task<ExperienceProgress> Checkpoint(ProgressRequest request, ServerCallContext context) =>
        Task.FromResult(store.Checkpoint(context.User()));

    public override Task<ExperienceProgress> RecordInteraction(InteractionRequest request, ServerCallContext context) =>
        Task.FromResult(store.RecordInteraction(context.User(), request));

    public override Task<EasterEggAcknowledgementResponse> AcknowledgeEasterEggs(EasterEggAcknowledgement request, ServerCallContext context)
    {
        store.AcknowledgeEggs(context.User(), request.Keys);
        return Task.FromResult(new EasterEggAcknowledgementResponse());
    }

    public override Task<LeaderboardResponse> GetLeaderboard(LeaderboardRequest request, ServerCallContext context) =>
        Task.FromResult(store.Leaderboard(context.User(), request));
}

public sealed class SupportGrpcService(StubStore store) : SupportService.SupportServiceBase
{
    public override Task<SupportStatusResponse> GetSupportStatus(GetSupportStatusRequest request, ServerCallContext context) =>
        Task.FromResult(store.SupportStatus(context.User()));

    public override Task<PatreonLinkResponse> BeginPatreonLink(GetSupportStatusRequest request, ServerCallContext context) =>
        Task.FromResult(store.BeginPatreonLink(context.User(), context.GetHttpContext().Request.Host.Value!));
}

public sealed class AdministrationGrpcService(StubStore store) : AdministrationService.AdministrationServiceBase
{
    public override Task<AccessProfile> GetMyAccess(GetMyAccessRequest request, ServerCallContext context) =>
        Task.FromResult(store.GetMyAccess(context.User()));

    public override Task<SearchUsersResponse> SearchUsers(SearchUsersRequest request, ServerCallContext context) =>
        Task.FromResult(store.SearchUsers(context.User(), request));

    public override Task<ListTeamResponse> ListTeam(ListTeamRequest request, ServerCallContext context) =>
        Task.FromResult(store.ListTeam(context.User(), request));

    public override Task<SetUserAccessResponse> SetUserAccess(SetUserAccessRequest request, ServerCallContext context) =>
        Task.FromResult(store.SetUserAccess(context.User(), request));
}
