using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;

namespace FenmeNex.Server.Stub.Race;

public sealed record CarState(DriverData Driver, int Position, DriverRaceStatus Status, string Gap, string Interval,
    double IntervalSeconds, string LastLap, string BestLap, string[] Sectors, TimingSegmentStatus[] SectorStatus,
    TyreCompound Compound, int TyreAge, bool Active, float X, float Y, double SpeedMs, double Throttle,
    double Brake, bool Drs);

public sealed record RaceFrame(RacePlan Plan, double Time, SessionStatus Status, TrackFlag Flag, int Lap,
    IReadOnlyList<CarState> Cars, (float X, float Y)? SafetyCar);

/// <summary>Where every car is at a given race time, and what the timing screens show of it.</summary>
public sealed partial class RacePlan
{
    public int LapAt(double time) => time < 0 ? 0
        : Math.Min(Laps, _cars.Max(car => (Count(car, time) - 1) / 3) + 1);

    public RaceFrame Frame(double time)
    {
        var order = _cars
            .OrderByDescending(car => time >= car.RetireAt ? 0 : 1)
            .ThenByDescending(car => Count(car, time))
            .ThenBy(car => Count(car, time) is var count and > 0 ? car.Cross[count - 1] : car.Grid)
            .ThenBy(car => car.Grid)
            .ToArray();
        var flag = FlagAt(time);
        var bests = new double[3];
        Array.Fill(bests, double.MaxValue);
        foreach (var car in _cars)
        {
            for (var lap = 1; lap <= CompletedLaps(car, time); lap++)
            {
                for (var sector = 0; sector < 3; sector++) bests[sector] = Math.Min(bests[sector], SectorTime(car, lap, sector));
            }
        }
        var states = new List<CarState>(order.Length);
        for (var index = 0; index < order.Length; index++)
        {
            states.Add(State(order[index], index + 1, index == 0 ? null : order[index - 1], order[0], time, flag, bests));
        }
        (float, float)? safetyCar = SafetyCarOut(time) && states.Count > 0
            ? Track.PointAt(Fraction(order[0], time).Fraction + 0.02)
            : null;
        var status = time < 0 ? SessionStatus.Waiting : flag switch
        {
            TrackFlag.Finished => SessionStatus.Finished,
            TrackFlag.Safety => SessionStatus.SafetyCar,
            TrackFlag.Vsc => SessionStatus.VirtualSafetyCar,
            TrackFlag.Yellow or TrackFlag.DoubleYellow => SessionStatus.Yellow,
            TrackFlag.Red => SessionStatus.Red,
            _ => SessionStatus.Green,
        };
        return new RaceFrame(this, time, status, flag, LapAt(time), states, safetyCar);
    }

    private CarState State(Car car, int position, Car? ahead, Car leader, double time, TrackFlag flag, double[] bests)
    {
        var count = Count(car, time);
        var laps = CompletedLaps(car, time);
        var retired = time >= car.RetireAt;
        var finished = time >= car.FinishAt;
        var (fraction, offset, inLane, speed) = Fraction(car, time);
        var gap = "";
        var interval = "";
        var intervalSeconds = double.MaxValue;
        if (!retired && count > 0 && position > 1)
        {
            gap = GapText(car, leader, count);
            interval = GapText(car, ahead!, count);
            if (Count(ahead!, time) - count < 3) intervalSeconds = car.Cross[count - 1] - ahead!.Cross[count - 1];
        }
        var sectors = new string[3];
        var statuses = new TimingSegmentStatus[3];
        var best = double.MaxValue;
        for (var lap = 1; lap <= laps; lap++) best = Math.Min(best, LapTime(car, lap));
        for (var sector = 0; sector < 3; sector++)
        {
            if (laps == 0) { sectors[sector] = "--"; continue; }
            var value = SectorTime(car, laps, sector);
            var personal = Enumerable.Range(1, laps).Min(lap => SectorTime(car, lap, sector));
            sectors[sector] = SectorText(value);
            statuses[sector] = value <= bests[sector] ? TimingSegmentStatus.BestOverall
                : value <= personal ? TimingSegmentStatus.PersonalBest
                : value > personal * 1.08 ? TimingSegmentStatus.Slower
                : TimingSegmentStatus.Regular;
        }
        var lapIndex = Math.Clamp(laps + 1, 1, Laps);
        // A retired car is classified DNF once the chequered flag is out.
        var status = retired ? flag == TrackFlag.Finished ? DriverRaceStatus.Dnf : DriverRaceStatus.Retired
            : finished ? DriverRaceStatus.Finished
            : inLane ? DriverRaceStatus.Pit : DriverRaceStatus.Running;
        var (x, y) = Track.PointAt(fraction, offset);
        var (throttle, brake) = Pedals(fraction, speed, inLane);
        var drs = !inLane && time >= 0 && flag == TrackFlag.Green && laps >= 2 && intervalSeconds < 1.0
            && Track.SpeedAt(fraction) >= Track.TopSpeed * 0.9;
        return new CarState(car.Driver, position, status, gap, interval, intervalSeconds,
            laps > 0 ? LapText(LapTime(car, laps)) : "--", laps > 0 ? LapText(best) : "--", sectors, statuses,
            car.Compound[lapIndex], car.TyreAge[lapIndex] + (finished ? 1 : 0), time < 0 || !(retired || finished),
            x, y, retired || finished || time < 0 ? 0 : speed, throttle, brake, drs);
    }

    /// <summary>Lap fraction, sideways offset (pit lane), whether the car is in the pit lane, and its speed.</summary>
    private (double Fraction, double Offset, bool InLane, double Speed) Fraction(Car car, double time)
    {
        if (time < car.Cross[0]) return (-(car.Grid * 8 + 5) / Track.Length, car.Grid % 2 == 0 ? 3 : -3, false, 0);
        time = Math.Min(time, Math.Min(car.RetireAt, car.FinishAt));
        var count = Math.Max(1, Math.Min(Count(car, time), car.Cross.Length - 1));
        var start = car.Cross[count - 1];
        var end = car.Cross[count];
        var sector = (count - 1) % 3;
        var lap = (count - 1) / 3 + 1;
        double from = sector / 3d, to = (sector + 1) / 3d;
        if (sector == 2 && car.Pits.TryGetValue(lap, out var pit))
        {
            var laneStart = end - pit.Lane;
            if (time >= laneStart)
            {
                var drive = pit.Lane - pit.Stationary;
                var elapsed = time - laneStart;
                var toBox = drive * 0.75;
                var moving = elapsed < toBox || elapsed >= toBox + pit.Stationary;
                var progress = elapsed < toBox ? 0.96 + 0.035 * elapsed / toBox
                    : elapsed < toBox + pit.Stationary ? 0.995
                    : 0.995 + 0.005 * Math.Min(1, (elapsed - toBox - pit.Stationary) / (drive * 0.25));
                return (progress, 14, true, moving ? 22.2 : 0);
            }
            to = Track.TimeAtFraction(0.96);
            end = laneStart;
        }
        var u = Math.Clamp((time - start) / Math.Max(1e-6, end - start), 0, 1);
        var fraction = Track.FractionAtTime(from + u * (to - from));
        var pace = (to - from) * Circuit.BaseLapSeconds / Math.Max(1e-6, end - start);
        return (fraction, 0, false, Track.SpeedAt(fraction) * pace);
    }

    private (double Throttle, double Brake) Pedals(double fraction, double speed, bool inLane)
    {
        if (speed <= 0) return (0, 0);
        if (inLane) return (18, 0);
        var here = Track.SpeedAt(fraction);
        var ahead = Track.SpeedAt(fraction + 12 / Track.Length);
        if (ahead < here - 0.15) return (0, Math.Clamp((here - ahead) * 12, 25, 100));
        return (ahead > here + 0.05 || here >= Track.TopSpeed * 0.97 ? 100 : 45 + 45 * here / Track.TopSpeed, 0);
    }

    private string GapText(Car car, Car reference, int count)
    {
        var behind = Count(reference, car.Cross[count - 1]) - count;
        if (behind >= 3)
        {
            var lapsDown = behind / 3;
            return $"+{lapsDown} TOUR{(lapsDown > 1 ? "S" : "")}";
        }
        return string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"+{Math.Max(0, car.Cross[count - 1] - reference.Cross[count - 1]):0.000}");
    }

    private static int Count(Car car, double time)
    {
        var index = Array.BinarySearch(car.Cross, 0, car.Valid, time);
        var count = index >= 0 ? index + 1 : ~index;
        // Same-time crossings are all counted.
        while (count < car.Valid && car.Cross[count] <= time) count++;
        return count;
    }

    private static int CompletedLaps(Car car, double time) => Math.Max(0, (Count(car, time) - 1) / 3);

    private static double LapTime(Car car, int lap) => car.Cross[3 * lap] - car.Cross[3 * lap - 3];

    private static double SectorTime(Car car, int lap, int sector) =>
        car.Cross[3 * lap - 2 + sector] - car.Cross[3 * lap - 3 + sector];
}
