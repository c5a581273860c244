using FenmeNex.Contracts.Championship;

namespace FenmeNex.Server.Stub.Race;

/// <summary>
/// Runs the season's races one after another on the wall clock (sped up by the race-speed setting): a round
/// waits for its start, is raced, stays finished a while, then the next round opens. The first rounds of the
/// season are raced at start-up so that the championship has standings; every finished race adds its result.
/// </summary>
public sealed class RaceClock
{
    private static readonly int[] Points = [25, 18, 15, 12, 10, 8, 6, 4, 2, 1];
    private readonly int _seed;
    private readonly double _speed;
    private readonly TimeProvider _time;
    private readonly object _gate = new();
    private readonly List<(IReadOnlyList<Classified> Result, int Laps)> _results = [];
    private RacePlan _current;
    private RacePlan? _previous;
    private RaceFrame? _frame;
    private DateTimeOffset _opened;
    private DateTimeOffset _standingsUpdated;

    public RaceClock(SeasonData data, int seed, double speed, TimeProvider time, int completedRounds = 3)
    {
        Data = data;
        _seed = seed;
        _speed = speed > 0 ? speed : 1;
        _time = time;
        _opened = _standingsUpdated = time.GetUtcNow();
        var season = _opened.Year;
        completedRounds = Math.Clamp(completedRounds, 0, data.Circuits.Count - 1);
        for (var round = 1; round <= completedRounds; round++)
        {
            var plan = new RacePlan(data, seed, season, round);
            _results.Add((plan.Classification(), plan.Laps));
        }
        _current = new RacePlan(data, seed, season, completedRounds + 1);
    }

    public SeasonData Data { get; }

    /// <summary>Race seconds per wall-clock second.</summary>
    public double Speed => _speed;

    /// <summary>The race of the moment and its race time (negative before the start).</summary>
    public (RacePlan Plan, double Time) Now()
    {
        lock (_gate)
        {
            while (true)
            {
                var time = (_time.GetUtcNow() - _opened).TotalSeconds * _speed - RacePlan.WaitSeconds;
                if (time < _current.End) return (_current, time);
                _results.Add((_current.Classification(), _current.Laps));
                _opened += TimeSpan.FromSeconds((RacePlan.WaitSeconds + _current.End) / _speed);
                _standingsUpdated = _opened;
                _previous = _current;
                var season = _current.Season;
                var round = _current.Round + 1;
                if (round > Data.Circuits.Count)
                {
                    season++;
                    round = 1;
                    _results.Clear();
                }
                _current = new RacePlan(Data, _seed, season, round);
            }
        }
    }

    /// <summary>Where the race is now; one frame serves every stream that asks within 100 ms.</summary>
    public RaceFrame Frame()
    {
        var (plan, time) = Now();
        lock (_gate)
        {
            if (_frame is { } cached && cached.Plan == plan && Math.Abs(cached.Time - time) < 0.1 * _speed) return cached;
        }
        var frame = plan.Frame(time);
        lock (_gate) _frame = frame;
        return frame;
    }

    /// <summary>The current or the previous race with this session id.</summary>
    public RacePlan? Find(string sessionId)
    {
        Now();
        lock (_gate)
        {
            return _current.SessionId == sessionId ? _current : _previous?.SessionId == sessionId ? _previous : null;
        }
    }

    public ChampionshipSnapshot Standings()
    {
        Now();
        List<(IReadOnlyList<Classified> Result, int Laps)> results;
        int season;
        lock (_gate)
        {
            results = [.. _results];
            season = _current.Season;
        }
        var snapshot = new ChampionshipSnapshot
        {
            Season = season,
            UpdatedAtUnixMs = _standingsUpdated.ToUnixTimeMilliseconds(),
            IsStale = false,
        };
        var drivers = Table(results, item => item.Driver.Code, Data.Drivers.Select(item => item.Code));
        var before = Table(results.SkipLast(1).ToList(), item => item.Driver.Code, []);
        foreach (var (code, position, points, wins) in drivers)
        {
            var driver = Data.Drivers.First(item => item.Code == code);
            var team = Data.TeamOf(driver);
            snapshot.Drivers.Add(new DriverStanding
            {
                Position = position, FullName = driver.Name, Code = driver.Code, TeamName = team.Name,
                Points = points, Wins = wins, TeamColorHex = team.Color,
                PositionChange = Change(before, code, position),
            });
        }
        var teams = Table(results, item => item.Driver.Team, Data.Teams.Select(item => item.Name));
        var teamsBefore = Table(results.SkipLast(1).ToList(), item => item.Driver.Team, []);
        foreach (var (name, position, points, wins) in teams)
        {
            var team = Data.Teams.First(item => item.Name == name);
            snapshot.Constructors.Add(new ConstructorStanding
            {
                Position = position, ConstructorId = Slug(name), Name = name, Points = points, Wins = wins,
                ColorHex = team.Color, PositionChange = Change(teamsBefore, name, position),
            });
        }
        return snapshot;
    }

    /// <summary>Points per key with the usual table (everyone listed, at 0 before the season's first race);
    /// a finisher scores with 90 % of the race distance.</summary>
    private static List<(string Key, int Position, double Points, int Wins)> Table(
        List<(IReadOnlyList<Classified> Result, int Laps)> results, Func<Classified, string> key, IEnumerable<string> everyone)
    {
        var totals = everyone.ToDictionary(item => item, _ => (Points: 0d, Wins: 0, Best: int.MaxValue));
        foreach (var (result, laps) in results)
        {
            foreach (var entry in result)
            {
                var scored = entry.Finished && entry.Laps >= laps * 0.9 && entry.Position <= Points.Length
                    ? Points[entry.Position - 1] : 0;
                var current = totals.GetValueOrDefault(key(entry), (0, 0, int.MaxValue));
                totals[key(entry)] = (current.Points + scored, current.Wins + (entry.Position == 1 ? 1 : 0),
                    Math.Min(current.Best, entry.Position));
            }
        }
        return totals.OrderByDescending(pair => pair.Value.Points).ThenByDescending(pair => pair.Value.Wins)
            .ThenBy(pair => pair.Value.Best).ThenBy(pair => pair.Key, StringComparer.Ordinal)
            .Select((pair, index) => (pair.Key, index + 1, pair.Value.Points, pair.Value.Wins)).ToList();
    }

    private static int Change(List<(string Key, int Position, double Points, int Wins)> before, string key, int position)
    {
        var previous = before.FirstOrDefault(item => item.Key == key);
        return previous.Key is null ? 0 : previous.Position - position;
    }

    private static string Slug(string name) =>
        string.Join('-', name.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));
}
