using System.Globalization;
using FenmeNex.Contracts.Timing;

namespace FenmeNex.Server.Stub.Race;

public sealed record FeedEvent(double Time, RaceControlFeedType Type, RaceControlSeverity Severity, int Lap,
    int Driver, string Title, string Message, string Status, int RadioMs);

public sealed record PitStop(double Time, int Driver, int Lap, int Number, double Stationary, double Lane,
    TyreCompound Before, TyreCompound After);

public sealed record Classified(DriverData Driver, int Position, int Laps, bool Finished, double Time);

internal sealed class Car(DriverData driver, int grid, double pace, int laps)
{
    public readonly DriverData Driver = driver;
    public readonly int Grid = grid;
    public readonly double Pace = pace;
    // Timing-point crossings since the start: index 0 is the start, 3L-2 and 3L-1 the sector lines of lap L,
    // 3L the finish line at the end of lap L. Only the first Valid ones happened (retirement, chequered flag).
    public readonly double[] Cross = new double[3 * laps + 1];
    public readonly TyreCompound[] Compound = new TyreCompound[laps + 2];
    public readonly int[] TyreAge = new int[laps + 2];
    public readonly Dictionary<int, PitStop> Pits = new();
    public int Valid = 3 * laps + 1, RetireLap;
    public double RetireAt = double.PositiveInfinity, FinishAt = double.PositiveInfinity, Penalty;
}

/// <summary>
/// One race, simulated whole from the seed when it is created: lap times from the car's pace, tyre wear and
/// noise; overtaking and the safety car's queue; pit stops with tyre changes; retirements bringing yellow flags,
/// virtual safety car or safety car; race-control events and team radios. Time 0 is the start; the session waits
/// <see cref="WaitSeconds"/> before it and stays finished <see cref="CooldownSeconds"/> after the chequered flag.
/// </summary>
public sealed partial class RacePlan
{
    public const double WaitSeconds = 60, CooldownSeconds = 120;

    private readonly Car[] _cars;
    private readonly List<(double Start, double End, TrackFlag Flag)> _flagSpans = [];
    private readonly List<(double Start, double End)> _safetyCar = [];

    public readonly string SessionId;
    public readonly int Season, Round, Laps;
    public readonly CircuitData Circuit;
    public readonly Track Track;
    public readonly IReadOnlyList<DriverData> Drivers;
    public readonly IReadOnlyList<FeedEvent> Feed;
    public readonly IReadOnlyList<PitStop> PitStops;
    public readonly IReadOnlyList<(double Time, TrackFlag Flag)> FlagChanges;
    public readonly double LeaderFinish, End;

    public RacePlan(SeasonData data, int seed, int season, int round)
    {
        var random = new Random(unchecked(seed * 1_000_003 + season * 101 + round));
        (Season, Round) = (season, round);
        Circuit = data.Circuits[(round - 1) % data.Circuits.Count];
        SessionId = $"course-{season}-{round:00}";
        Laps = Circuit.Laps;
        Track = new Track(Circuit.LengthMeters, Circuit.BaseLapSeconds, random);
        Drivers = data.Drivers;
        var grid = data.Drivers
            .Select(driver => (Driver: driver, Pace: data.TeamOf(driver).Pace + driver.Skill + Noise(random, 0.12)))
            .OrderBy(item => item.Pace + Noise(random, 0.15))
            .ToArray();
        _cars = grid.Select((item, index) => new Car(item.Driver, index, item.Pace, Laps)).ToArray();
        var stops = new List<PitStop>();
        var lapMode = new TrackFlag[Laps + 2];
        var incidents = PlanIncidents(random, lapMode);
        PlanStrategies(random);
        SimulateLaps(random, lapMode, stops);
        LeaderFinish = _cars.Where(car => car.RetireLap == 0).Min(car => car.Cross[3 * Laps]);
        foreach (var car in _cars.Where(car => car.RetireLap == 0))
        {
            var lap = Enumerable.Range(1, Laps).First(lap => car.Cross[3 * lap] >= LeaderFinish - 1e-9);
            car.Valid = 3 * lap + 1;
            car.FinishAt = car.Cross[3 * lap];
        }
        End = _cars.Max(car => double.IsFinite(car.FinishAt) ? car.FinishAt : 0) + CooldownSeconds;
        BuildFlags(incidents);
        FlagChanges = BuildFlagChanges();
        PitStops = stops.Where(stop => stop.Time < Math.Min(LeaderFinish, _cars.First(car => car.Driver.Number == stop.Driver).RetireAt))
            .OrderBy(stop => stop.Time).ToList();
        Feed = BuildFeed(random, incidents);
    }

    public IReadOnlyList<Classified> Classification()
    {
        var order = _cars
            .OrderByDescending(car => car.RetireLap == 0)
            .ThenByDescending(car => car.Valid)
            .ThenBy(car => car.RetireLap == 0 ? car.FinishAt + car.Penalty : -car.RetireAt)
            .ToArray();
        return order.Select((car, index) => new Classified(car.Driver, index + 1, (car.Valid - 1) / 3,
            car.RetireLap == 0, car.RetireLap == 0 ? car.FinishAt + car.Penalty : car.RetireAt)).ToList();
    }

    public TrackFlag FlagAt(double time)
    {
        if (time < 0) return TrackFlag.Unknown;
        if (time >= LeaderFinish) return TrackFlag.Finished;
        var flag = TrackFlag.Green;
        foreach (var span in _flagSpans)
        {
            if (time >= span.Start && time < span.End && Rank(span.Flag) > Rank(flag)) flag = span.Flag;
        }
        return flag;
    }

    public bool SafetyCarOut(double time) => time < LeaderFinish && _safetyCar.Any(span => time >= span.Start && time < span.End);

    private List<(Car Car, int Lap, double Fraction, TrackFlag Kind)> PlanIncidents(Random random, TrackFlag[] lapMode)
    {
        var incidents = new List<(Car, int, double, TrackFlag)>();
        foreach (var car in _cars)
        {
            if (random.NextDouble() >= 0.07) continue;
            var lap = random.Next(2, Laps);
            var roll = random.NextDouble();
            var kind = roll < 0.2 && lap <= Laps - 4 ? TrackFlag.Safety
                : roll < 0.5 && lap <= Laps - 3 ? TrackFlag.Vsc
                : roll < 0.75 ? TrackFlag.DoubleYellow : TrackFlag.Yellow;
            car.RetireLap = lap;
            incidents.Add((car, lap, 0.2 + random.NextDouble() * 0.6, kind));
            var neutralised = NeutralisedLaps(kind);
            lapMode[lap] = Worst(lapMode[lap], TrackFlag.Yellow);
            for (var next = lap + 1; next <= Math.Min(Laps, lap + neutralised); next++)
            {
                lapMode[next] = Worst(lapMode[next], kind);
            }
        }
        return incidents;
    }

    private void PlanStrategies(Random random)
    {
        foreach (var car in _cars)
        {
            var start = random.NextDouble() < 0.4 ? TyreCompound.Soft : TyreCompound.Medium;
            var twoStops = random.NextDouble() < 0.3 && Laps >= 12;
            var pitLaps = twoStops
                ? new[] { (int)(Laps * 0.3) + random.Next(-1, 2), (int)(Laps * 0.65) + random.Next(-1, 2) }
                : new[] { (int)(Laps * 0.5) + random.Next(-2, 3) };
            var compound = start;
            var age = 0;
            for (var lap = 1; lap <= Laps; lap++)
            {
                car.Compound[lap] = compound;
                car.TyreAge[lap] = age++;
                if (!pitLaps.Contains(lap) || lap >= Laps) continue;
                var stationary = 2.05 + Math.Abs(Noise(random, 0.35)) + (random.NextDouble() < 0.06 ? 2 + random.NextDouble() * 4 : 0);
                var next = compound == TyreCompound.Hard ? TyreCompound.Medium : TyreCompound.Hard;
                car.Pits[lap] = new PitStop(0, car.Driver.Number, lap, car.Pits.Count + 1, Math.Round(stationary, 3),
                    Math.Round(19.5 + random.NextDouble() * 1.5 + stationary, 1), compound, next);
                compound = next;
                age = 0;
            }
        }
    }

    private void SimulateLaps(Random random, TrackFlag[] lapMode, List<PitStop> stops)
    {
        var baseLap = Circuit.BaseLapSeconds;
        var inLane = Track.TimeAtFraction(0.96);
        foreach (var car in _cars) car.Cross[0] = car.Grid * 0.25;
        for (var lap = 1; lap <= Laps; lap++)
        {
            Car? ahead = null;
            foreach (var car in _cars.Where(car => car.RetireLap == 0 || car.RetireLap >= lap)
                         .OrderBy(car => car.Cross[3 * lap - 3]))
            {
                var start = car.Cross[3 * lap - 3];
                var pace = baseLap + car.Pace + TyreEffect(car.Compound[lap], car.TyreAge[lap]) - 0.035 * lap
                    + Noise(random, 0.22) + (lap == 1 ? 1.5 + car.Grid * 0.05 : 0);
                pace *= lapMode[lap] switch { TrackFlag.Safety => 1.45, TrackFlag.Vsc => 1.35, _ => 1 };
                if (lapMode[lap] is TrackFlag.Yellow or TrackFlag.DoubleYellow) pace += 0.4;
                var pitting = car.Pits.TryGetValue(lap, out var pit);
                var total = pace + (pitting ? pit!.Lane - (1 - inLane) * pace : 0);
                var end = start + total;
                var interacting = ahead is not null && !pitting && !ahead.Pits.ContainsKey(lap);
                if (interacting && lapMode[lap] == TrackFlag.Safety)
                {
                    end = Math.Max(end, ahead!.Cross[3 * lap] + 0.8);
                }
                else if (interacting && end < ahead!.Cross[3 * lap] + 0.25)
                {
                    var faster = ahead.Cross[3 * lap] - end;
                    if (faster <= 0 || random.NextDouble() > 0.35 + faster * 0.3)
                    {
                        end = ahead.Cross[3 * lap] + 0.25 + random.NextDouble() * 0.35;
                    }
                }
                var s1 = pace / 3 * (1 + Noise(random, 0.01));
                var s2 = pace / 3 * (1 + Noise(random, 0.01));
                car.Cross[3 * lap - 2] = start + s1;
                car.Cross[3 * lap - 1] = start + s1 + s2;
                car.Cross[3 * lap] = Math.Max(end, start + s1 + s2 + 1);
                if (pitting)
                {
                    car.Pits[lap] = pit! with { Time = car.Cross[3 * lap] };
                    stops.Add(car.Pits[lap]);
                }
                if (car.RetireLap == lap) continue;
                ahead = car;
            }
        }
    }

    private void BuildFlags(List<(Car Car, int Lap, double Fraction, TrackFlag Kind)> incidents)
    {
        foreach (var (car, lap, fraction, kind) in incidents)
        {
            var at = car.Cross[3 * lap - 3] + fraction * (car.Cross[3 * lap] - car.Cross[3 * lap - 3]);
            car.RetireAt = at;
            car.Valid = Enumerable.Range(0, 3 * lap + 1).Count(index => car.Cross[index] <= at);
            var neutralisedLaps = NeutralisedLaps(kind);
            var end = neutralisedLaps == 0 ? at + 35 : LeaderCrossing(Math.Min(Laps, lap + neutralisedLaps));
            _flagSpans.Add((at, neutralisedLaps == 0 ? end : at + 5, kind == TrackFlag.DoubleYellow ? kind : TrackFlag.Yellow));
            if (neutralisedLaps > 0) _flagSpans.Add((at + 5, end, kind));
            if (kind == TrackFlag.Safety) _safetyCar.Add((at + 5, end));
        }
    }

    private List<(double, TrackFlag)> BuildFlagChanges()
    {
        var times = _flagSpans.SelectMany(span => new[] { span.Start, span.End }).Append(0).Append(LeaderFinish)
            .Where(time => time <= LeaderFinish).Distinct().Order();
        var changes = new List<(double, TrackFlag)>();
        foreach (var time in times)
        {
            var flag = FlagAt(time);
            if (changes.Count == 0 || changes[^1].Item2 != flag) changes.Add((time, flag));
        }
        return changes;
    }

    private double LeaderCrossing(int lap) => _cars.Where(car => car.RetireLap == 0 || car.RetireLap > lap)
        .Min(car => car.Cross[3 * lap]);

    private static double TyreEffect(TyreCompound compound, int age) => compound switch
    {
        TyreCompound.Soft => -0.6 + 0.09 * age,
        TyreCompound.Hard => 0.4 + 0.03 * age,
        _ => 0.05 * age,
    };

    /// <summary>Laps run behind the safety car (3) or under VSC (2) after the lap of the incident.</summary>
    private static int NeutralisedLaps(TrackFlag kind) => kind switch { TrackFlag.Safety => 3, TrackFlag.Vsc => 2, _ => 0 };

    private static int Rank(TrackFlag flag) => flag switch
    {
        TrackFlag.Safety => 4, TrackFlag.Vsc => 3, TrackFlag.DoubleYellow => 2, TrackFlag.Yellow => 1, _ => 0,
    };

    private static TrackFlag Worst(TrackFlag a, TrackFlag b) => Rank(a) >= Rank(b) ? a : b;

    internal static double Noise(Random random, double deviation)
    {
        var u = 1 - random.NextDouble();
        return deviation * Math.Sqrt(-2 * Math.Log(u)) * Math.Cos(Math.Tau * random.NextDouble());
    }

    internal static string LapText(double seconds) => seconds <= 0 || !double.IsFinite(seconds) ? "--"
        : string.Create(CultureInfo.InvariantCulture, $"{(int)(seconds / 60)}:{seconds % 60:00.000}");

    internal static string SectorText(double seconds) => seconds <= 0 || !double.IsFinite(seconds) ? "--"
        : seconds >= 60 ? LapText(seconds) : seconds.ToString("0.000", CultureInfo.InvariantCulture);
}
