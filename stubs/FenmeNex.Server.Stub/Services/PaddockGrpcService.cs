using FenmeNex.Contracts.Paddock;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;
using FenmeNex.Server.Stub.State;
using Grpc.Core;
using static FenmeNex.Server.Stub.Services.AuthGrpcService;

namespace FenmeNex.Server.Stub.Services;

/// <summary>Paddock Diffusion: access, admission, chat and moderation, predictions, and the embedded race panels
/// (the same race as the timing service, for VIPs and staff with paddock access).</summary>
public sealed class PaddockGrpcService(StubStore store, RaceStreams race) : PaddockService.PaddockServiceBase
{
    public override Task<PaddockState> GetState(GetPaddockStateRequest request, ServerCallContext context) =>
        Ok(store.GetPaddockState(context.User()));

    public override Task<PaddockActionResponse> Unlock(UnlockPaddockRequest request, ServerCallContext context) =>
        Ok(store.Unlock(context.User(), request.Code));

    public override Task<PaddockState> JoinAdmissionQueue(JoinAdmissionQueueRequest request, ServerCallContext context) =>
        Ok(store.JoinQueue(context.User()));

    public override Task<PaddockState> LeaveAdmissionQueue(LeaveAdmissionQueueRequest request, ServerCallContext context) =>
        Ok(store.LeaveQueue(context.User()));

    public override Task<PaddockActionResponse> CreateSession(CreatePaddockSessionRequest request, ServerCallContext context) =>
        Ok(store.CreateSession(context.User(), request.AccessCode));

    public override Task<PaddockActionResponse> EndSession(EndPaddockSessionRequest request, ServerCallContext context) =>
        Ok(store.EndSession(context.User()));

    public override Task<PublisherCredentials> RotatePublisherKey(RotatePublisherKeyRequest request, ServerCallContext context) =>
        Ok(store.RotatePublisherKey(context.User()));

    public override Task<ChatMessageList> ListMessages(ListMessagesRequest request, ServerCallContext context) =>
        Ok(store.ListMessages(context.User(), request.AfterUnix));

    public override Task<ChatIdentity> GetChatIdentity(ChatIdentityRequest request, ServerCallContext context) =>
        Ok(store.ChatIdentity(context.User(), request.UserId));

    public override Task<ChatActionResponse> SendMessage(SendMessageRequest request, ServerCallContext context) =>
        Ok(store.SendMessage(context.User(), request.Body));

    public override Task<ChatActionResponse> ModerateChat(ModerateChatRequest request, ServerCallContext context) =>
        Ok(store.Moderate(context.User(), request));

    /// <summary>Chat, predictions, sanctions aimed at the caller, access changes; ends with the session or a ban.</summary>
    public override async Task WatchEvents(WatchPaddockRequest request, IServerStreamWriter<PaddockEvent> responseStream,
        ServerCallContext context)
    {
        var user = context.User();
        using var subscription = store.PaddockEvents.Subscribe(user);
        if (!store.HasPaddockAccess(user))
        {
            throw new RpcException(new Status(StatusCode.PermissionDenied, "Accès au paddock requis."));
        }
        await foreach (var item in subscription.Reader.ReadAllAsync(context.CancellationToken))
        {
            await responseStream.WriteAsync(item, context.CancellationToken);
        }
    }

    public override Task<PredictionSnapshot> GetPrediction(PredictionQuery request, ServerCallContext context) =>
        Ok(store.GetPrediction(context.User()));

    /// <summary>The management view of the predictions (staff only).</summary>
    public override async Task WatchPredictions(PredictionQuery request, IServerStreamWriter<PredictionSnapshot> responseStream,
        ServerCallContext context)
    {
        var user = context.User();
        using var subscription = store.ManagedPredictions.Subscribe(user);
        if (store.ManagedPrediction(user) is { } current) await responseStream.WriteAsync(current, context.CancellationToken);
        await foreach (var snapshot in subscription.Reader.ReadAllAsync(context.CancellationToken))
        {
            await responseStream.WriteAsync(snapshot, context.CancellationToken);
        }
    }

    public override Task<PredictionSnapshot> CreatePrediction(CreatePredictionRequest request, ServerCallContext context) =>
        Ok(store.CreatePrediction(context.User(), request));

    public override Task<PredictionSnapshot> PlacePrediction(PlacePredictionRequest request, ServerCallContext context) =>
        Ok(store.PlacePrediction(context.User(), request));

    public override Task<PredictionSnapshot> ManagePrediction(ManagePredictionRequest request, ServerCallContext context) =>
        Ok(store.ManagePrediction(context.User(), request));

    public override Task<TrackLayout> GetEmbeddedTrack(SessionRequest request, ServerCallContext context)
    {
        RaceStreams.Check(Vip(context));
        return Ok(race.Layout());
    }

    public override Task<RadioClipResponse> GetEmbeddedRadio(RadioClipRequest request, ServerCallContext context)
    {
        RaceStreams.Check(Vip(context));
        return Ok(race.Radio(request.ClipId));
    }

    public override Task WatchEmbeddedPositions(SessionRequest request, IServerStreamWriter<PositionUpdate> responseStream,
        ServerCallContext context) => race.Positions(responseStream, context, Vip(context));

    public override Task WatchEmbeddedPitStops(SessionRequest request, IServerStreamWriter<PitStopEvent> responseStream,
        ServerCallContext context) => race.PitStops(responseStream, context, Vip(context));

    public override Task WatchEmbeddedTelemetry(SessionRequest request, IServerStreamWriter<DriverTelemetryUpdate> responseStream,
        ServerCallContext context) => race.Telemetry(responseStream, context, Vip(context));

    public override Task WatchEmbeddedRaceControl(SessionRequest request, IServerStreamWriter<RaceControlMessage> responseStream,
        ServerCallContext context) => race.Flags(responseStream, context, Vip(context));

    public override Task WatchEmbeddedRaceControlFeed(SessionRequest request, IServerStreamWriter<RaceControlFeedItem> responseStream,
        ServerCallContext context) => race.Feed(responseStream, context, Vip(context));

    /// <summary>The embedded panels' gate: paddock access and VIP (or staff); checked again every tick of a stream.</summary>
    private Func<bool> Vip(ServerCallContext context)
    {
        var user = context.User();
        return () => store.HasPaddockAccess(user, vip: true);
    }
}
