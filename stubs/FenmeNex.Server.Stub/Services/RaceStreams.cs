using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;
using FenmeNex.Server.Stub.Race;
using Google.Protobuf;
using Grpc.Core;

namespace FenmeNex.Server.Stub.Services;

/// <summary>
/// The race as streams, shared by the timing service and the paddock's embedded panels. State streams (timing,
/// positions, telemetry, flag) look at the race every half second and send what changed, and everything again
/// every 5 s while a round waits for its start (as a live feed repeats the grid); event streams (pit
/// stops, race-control feed) send the race's past events on connection, then each new one. When a round ends and
/// the next opens, the streams go on with the new race. A stream stops with PermissionDenied when
/// <c>allowed</c> turns false.
/// </summary>
public sealed class RaceStreams(RaceClock race)
{
    public static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(500);

    public SessionInfo Info()
    {
        var frame = race.Frame();
        return new SessionInfo
        {
            SessionId = frame.Plan.SessionId, CircuitName = frame.Plan.Circuit.Name, CurrentLap = frame.Lap,
            TotalLaps = frame.Plan.Laps, Status = frame.Status,
        };
    }

    public DriverList Drivers()
    {
        var list = new DriverList();
        foreach (var driver in race.Frame().Plan.Drivers)
        {
            list.Drivers.Add(new Driver
            {
                DriverNumber = driver.Number, Code = driver.Code, FullName = driver.Name, TeamName = driver.Team,
                TeamColorHex = race.Data.TeamOf(driver).Color,
            });
        }
        return list;
    }

    public TrackLayout Layout() => race.Frame().Plan.Track.ToLayout();

    public Task Timing(IServerStreamWriter<TimingUpdate> writer, ServerCallContext context, Func<bool>? allowed = null) =>
        States(writer, context, allowed, frame => frame.Cars.Select(car => (car.Driver.Code, new TimingUpdate
        {
            DriverNumber = car.Driver.Number, Position = car.Position, GapToLeader = car.Gap, Interval = car.Interval,
            LastLapTime = car.LastLap, BestLapTime = car.BestLap, TyreCompound = car.Compound, TyreAgeLaps = car.TyreAge,
            CurrentLap = frame.Lap, RaceStatus = car.Status, Sector1Time = car.Sectors[0], Sector2Time = car.Sectors[1],
            Sector3Time = car.Sectors[2], Sector1Status = car.SectorStatus[0], Sector2Status = car.SectorStatus[1],
            Sector3Status = car.SectorStatus[2],
        })), (item, time) => item.TimestampMs = time);

    public Task Positions(IServerStreamWriter<PositionUpdate> writer, ServerCallContext context, Func<bool>? allowed = null) =>
        States(writer, context, allowed, frame => frame.Cars.Select(car => (car.Driver.Code, new PositionUpdate
        {
            DriverNumber = car.Driver.Number, X = car.X, Y = car.Y, IsActive = car.Active,
            VehicleType = TrackVehicleType.Driver,
        })).Append(("SC", new PositionUpdate
        {
            DriverNumber = 0, VehicleType = TrackVehicleType.SafetyCar, IsActive = frame.SafetyCar is not null,
            X = frame.SafetyCar?.X ?? 0, Y = frame.SafetyCar?.Y ?? 0,
        })), (item, time) => item.TimestampMs = time);

    public Task Telemetry(IServerStreamWriter<DriverTelemetryUpdate> writer, ServerCallContext context, Func<bool>? allowed = null) =>
        States(writer, context, allowed, frame => frame.Cars.Select(car =>
        {
            var kph = car.SpeedMs * 3.6;
            var gear = kph <= 0 ? 0 : Math.Clamp(1 + (int)((kph - 40) / 38), 1, 8);
            var band = kph <= 0 ? 0 : Math.Clamp((kph - (40 + (gear - 1) * 38)) / 38, 0, 1);
            return (car.Driver.Code, new DriverTelemetryUpdate
            {
                DriverNumber = car.Driver.Number, SpeedKph = Math.Round(kph, 1), Gear = gear,
                ThrottlePercent = Math.Round(car.Throttle), BrakePercent = Math.Round(car.Brake),
                Rpm = kph <= 0 ? 0 : (int)(9800 + 2200 * band), DrsOpen = car.Drs,
            });
        }), (item, time) => item.TimestampMs = time);

    public Task Flags(IServerStreamWriter<RaceControlMessage> writer, ServerCallContext context, Func<bool>? allowed = null) =>
        States(writer, context, allowed, frame => frame.Flag == TrackFlag.Unknown ? []
            : [("flag", new RaceControlMessage { Flag = frame.Flag, Message = frame.Flag.ToString() })],
            (item, time) => item.TimestampMs = time);

    public Task PitStops(IServerStreamWriter<PitStopEvent> writer, ServerCallContext context, Func<bool>? allowed = null) =>
        Events(writer, context, allowed, plan => plan.PitStops.Select(stop => (stop.Time, new PitStopEvent
        {
            DriverNumber = stop.Driver, LapNumber = stop.Lap, StopDurationSeconds = stop.Stationary,
            IsFastStop = stop.Stationary < 2.3, TyreBefore = stop.Before, TyreAfter = stop.After, StopNumber = stop.Number,
            PitLaneDurationSeconds = stop.Lane,
        })), (item, time) => item.TimestampMs = time);

    public Task Feed(IServerStreamWriter<RaceControlFeedItem> writer, ServerCallContext context, Func<bool>? allowed = null)
    {
        var host = context.GetHttpContext().Request.Host.Value;
        return Events(writer, context, allowed, plan => plan.Feed.Select((item, index) => (item.Time, new RaceControlFeedItem
        {
            EventId = $"{plan.SessionId}-{index}", Type = item.Type, Severity = item.Severity, LapNumber = item.Lap,
            DriverNumber = item.Driver, Title = item.Title, Message = item.Message, StatusLabel = item.Status,
            RadioClipId = item.RadioMs > 0 ? $"https://{host}/radio/{plan.SessionId}/{index}.wav" : "",
            RadioDurationMs = item.RadioMs,
        })), (item, time) => item.TimestampMs = time, 100);
    }

    /// <summary>A radio clip of the current or the previous race: its id is the https address the feed gave.</summary>
    public RadioClipResponse Radio(string clipId)
    {
        var parts = clipId.Split('/');
        return parts.Length > 2 && parts[^1].EndsWith(".wav") && int.TryParse(parts[^1][..^4], out var index)
            && race.Find(parts[^2]) is { } plan && index >= 0 && index < plan.Feed.Count && plan.Feed[index].RadioMs > 0
            ? new() { AudioData = ByteString.CopyFrom(RadioSynth.Wav(parts[^2] + index, plan.Feed[index].RadioMs)), ContentType = "audio/wav" }
            : throw new RpcException(new Status(StatusCode.NotFound, "Radio introuvable."));
    }

    private async Task States<T>(IServerStreamWriter<T> writer, ServerCallContext context, Func<bool>? allowed,
        Func<RaceFrame, IEnumerable<(string Key, T Item)>> items, Action<T, long> stamp) where T : class, IMessage<T>
    {
        var sent = new Dictionary<string, T>();
        string? session = null;
        var repeatAt = DateTimeOffset.MinValue;
        while (!context.CancellationToken.IsCancellationRequested)
        {
            Check(allowed);
            var frame = race.Frame();
            if (frame.Plan.SessionId != session || frame.Status == SessionStatus.Waiting && DateTimeOffset.UtcNow >= repeatAt)
            {
                sent.Clear();
                session = frame.Plan.SessionId;
                repeatAt = DateTimeOffset.UtcNow.AddSeconds(5);
            }
            foreach (var (key, item) in items(frame))
            {
                if (sent.TryGetValue(key, out var last) && last.Equals(item)) continue;
                sent[key] = item;
                var copy = item.Clone();
                stamp(copy, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                await writer.WriteAsync(copy, context.CancellationToken);
            }
            await Task.Delay(Tick, context.CancellationToken);
        }
    }

    private async Task Events<T>(IServerStreamWriter<T> writer, ServerCallContext context, Func<bool>? allowed,
        Func<RacePlan, IEnumerable<(double Time, T Item)>> items, Action<T, long> stamp, int history = int.MaxValue)
        where T : class, IMessage<T>
    {
        string? session = null;
        var sentUntil = double.NegativeInfinity;
        while (!context.CancellationToken.IsCancellationRequested)
        {
            Check(allowed);
            var (plan, now) = race.Now();
            if (plan.SessionId != session)
            {
                session = plan.SessionId;
                sentUntil = double.NegativeInfinity;
            }
            var due = items(plan).Where(item => item.Time > sentUntil && item.Time <= now).TakeLast(history).ToList();
            foreach (var (time, item) in due)
            {
                stamp(item, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)((now - time) * 1000 / race.Speed));
                await writer.WriteAsync(item, context.CancellationToken);
            }
            sentUntil = now;
            await Task.Delay(Tick, context.CancellationToken);
        }
    }

    internal static void Check(Func<bool>? allowed)
    {
        if (allowed?.Invoke() == false)
        {
            throw new RpcException(new Status(StatusCode.PermissionDenied, "Réservé aux membres VIP présents dans le paddock."));
        }
    }
}
