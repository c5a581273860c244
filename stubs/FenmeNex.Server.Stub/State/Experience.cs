using FenmeNex.Contracts.Experience;
using FenmeNex.Contracts.Paddock;
using FenmeNex.Contracts.Session;
using Grpc.Core;

namespace FenmeNex.Server.Stub.State;

/// <summary>
/// Experience. XP is also the balance prediction stakes come from. Level L starts at 8·(L−1)² XP, up to level 21
/// at 3,200 XP, the most an account holds. Ranks: levels 1–5, 6–10, 11–15, 16–21. Watching (a checkpoint at
/// least 50 s after the last) earns 5 XP, an interaction 15 XP at most every 10 minutes; VIP doubles both; this
/// activity XP stops at 300 a day. The leaderboard is a snapshot rebuilt every quarter hour. Easter eggs:
/// paddock-insider (unlock the paddock), velocity-pass (interact while a race is live), night-owl (watch between
/// midnight and 5 am, server time), full-grid (the four race modules open at once).
/// </summary>
public sealed partial class StubStore
{
    public const int MaxXp = 3200, MaxLevel = 21;
    private static readonly (int FromLevel, string Key, string Name)[] Ranks =
    [
        (1, "sim-driver", "Pilote simu"), (6, "pitlane-warrior", "Guerrier de la pitlane"),
        (11, "paddock-partner", "Partenaire du paddock"), (16, "race-retiree", "Légende retraitée"),
    ];

    private List<(Account Account, int Xp, int Rank, string[] Eggs)> _board = [];
    private DateTimeOffset _boardNext;
    private readonly Dictionary<string, Dictionary<string, int>> _openStreams = new();

    public static int LevelOf(int xp) => Math.Min(MaxLevel, (int)Math.Sqrt(Math.Max(0, xp) / 8.0) + 1);

    public static int LevelStart(int level) => 8 * (level - 1) * (level - 1);

    public static (string Key, string Name) RankOf(int level) => Ranks.Where(rank => level >= rank.FromLevel).Select(rank => (rank.Key, rank.Name)).Last();

    public ExperienceProgress GetProgress(string userId)
    {
        lock (_gate) return Progress(User(userId), "");
    }

    public ExperienceProgress Checkpoint(string userId)
    {
        lock (_gate)
        {
            var account = User(userId);
            if (Now - account.LastCheckpoint < TimeSpan.FromSeconds(50)) return Progress(account, "");
            account.LastCheckpoint = Now;
            var earned = Earn(account, 5);
            if (earned == 0) return Progress(account, "");
            account.WatchedMinutes++;
            if (Now.ToLocalTime().Hour < 5) AwardEgg(account, "night-owl");
            return Progress(account, $"+{earned} XP · {account.WatchedMinutes} min de direct suivies");
        }
    }

    public ExperienceProgress RecordInteraction(string userId, InteractionRequest request)
    {
        if (request.Kind != InteractionKind.VelocityPassLocked) throw Fail(StatusCode.InvalidArgument, "Interaction inconnue.");
        var live = _race.Frame().Status is not (SessionStatus.Waiting or SessionStatus.Finished);
        lock (_gate)
        {
            var account = User(userId);
            if (Now - account.LastInteraction < TimeSpan.FromMinutes(10)) return Progress(account, "");
            account.LastInteraction = Now;
            if (live) AwardEgg(account, "velocity-pass");
            var earned = Earn(account, 15);
            return Progress(account, earned > 0 ? $"+{earned} XP · interaction" : "");
        }
    }

    public void AcknowledgeEggs(string userId, IEnumerable<string> keys)
    {
        lock (_gate)
        {
            var account = User(userId);
            account.AcknowledgedEggs.UnionWith(keys.Where(account.Eggs.Contains));
        }
    }

    /// <summary>Podium, a page (or the page around the caller), the caller's rank and when the snapshot is rebuilt.</summary>
    public LeaderboardResponse Leaderboard(string userId, LeaderboardRequest request)
    {
        lock (_gate)
        {
            if (Now >= _boardNext) RebuildBoard();
            var limit = request.Limit <= 0 ? 50 : Math.Min(request.Limit, 100);
            var self = _board.FindIndex(entry => entry.Account.Id == userId);
            var offset = request.AroundMe && self >= 0 ? Math.Max(0, self - limit / 2) : Math.Max(0, request.Offset);
            return new LeaderboardResponse
            {
                Podium = { _board.Take(3).Select(entry => Entry(entry, userId)) },
                Entries = { _board.Skip(offset).Take(limit).Select(entry => Entry(entry, userId)) },
                TotalUsers = _board.Count, SelfRank = self >= 0 ? _board[self].Rank : 0,
                NextRefreshUnixMs = _boardNext.ToUnixTimeMilliseconds(), ServerTimeUnixMs = Now.ToUnixTimeMilliseconds(),
            };
        }
    }

    /// <summary>Test hook: rebuilds the leaderboard snapshot now instead of at the next quarter hour.</summary>
    public void RefreshLeaderboard()
    {
        lock (_gate) RebuildBoard();
    }

    /// <summary>Test hook: credits (or debits) XP outside the activity rules, within 0..3,200.</summary>
    public void AddExperience(string email, int xp)
    {
        lock (_gate)
        {
            var account = ByEmail(email);
            account.Xp = Math.Clamp(account.Xp + xp, 0, MaxXp);
        }
    }

    /// <summary>Counts the race streams a user has open. Standings, track map and pit stops each read the timing
    /// stream; track map, pit stops and race control each have one more of their own.</summary>
    public IDisposable TrackStream(string userId, string kind)
    {
        lock (_gate)
        {
            var open = _openStreams.TryGetValue(userId, out var existing) ? existing : _openStreams[userId] = new();
            open[kind] = open.GetValueOrDefault(kind) + 1;
            if (open.GetValueOrDefault("timing") >= 3 && open.GetValueOrDefault("positions") > 0
                && open.GetValueOrDefault("pitstops") > 0 && open.GetValueOrDefault("feed") > 0) AwardEgg(User(userId), "full-grid");
            return new Release(() =>
            {
                lock (_gate) open[kind]--;
            });
        }
    }

    private int Earn(Account account, int amount)
    {
        var today = DateOnly.FromDateTime(Now.UtcDateTime);
        if (account.DailyDay != today) (account.DailyDay, account.DailyXp) = (today, 0);
        var earned = Math.Max(0, Math.Min(Math.Min(amount * (account.IsVip ? 2 : 1), 300 - account.DailyXp), MaxXp - account.Xp));
        account.DailyXp += earned;
        account.Xp += earned;
        return earned;
    }

    private static void AwardEgg(Account account, string key)
    {
        if (!account.Eggs.Contains(key)) account.Eggs.Add(key);
    }

    private ExperienceProgress Progress(Account account, string message)
    {
        var level = LevelOf(account.Xp);
        var (key, name) = RankOf(level);
        var capped = account.DailyDay == DateOnly.FromDateTime(Now.UtcDateTime) && account.DailyXp >= 300;
        var stake = _paddock?.Prediction is { Status: PredictionStatus.Open or PredictionStatus.Locked } prediction
            && prediction.Bets.TryGetValue(account.Id, out var bet) ? bet.Stake : 0;
        return new ExperienceProgress
        {
            Level = level, TotalXp = account.Xp, XpInLevel = account.Xp - LevelStart(level),
            XpForNextLevel = level == MaxLevel ? 0 : LevelStart(level + 1) - LevelStart(level), MaximumLevel = level == MaxLevel,
            EarningEnabled = !capped && account.Xp < MaxXp, RankKey = key, RankName = name, IsVip = account.IsVip,
            ActivityMessage = account.Xp >= MaxXp ? "Solde maximum atteint : 3 200 XP."
                : capped ? "Limite quotidienne de 300 XP atteinte : reviens demain." : message,
            XpMultiplier = account.IsVip ? 2 : 1, PendingPredictionXp = stake, EasterEggs = { account.Eggs },
            PendingEasterEggs = { account.Eggs.Where(egg => !account.AcknowledgedEggs.Contains(egg)) },
        };
    }

    /// <summary>Verified members by XP, the older account first at equal XP; each has its own rank.</summary>
    private void RebuildBoard()
    {
        var ordered = _accounts.Values.Where(item => item.Verified).OrderByDescending(item => item.Xp).ThenBy(item => item.CreatedAt).ToList();
        _board = [];
        foreach (var account in ordered)
        {
            _board.Add((account, account.Xp, _board.Count + 1, account.Eggs.ToArray()));
        }
        var now = Now;
        _boardNext = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute / 15 * 15, 0, TimeSpan.Zero).AddMinutes(15);
    }

    private static LeaderboardEntry Entry((Account Account, int Xp, int Rank, string[] Eggs) entry, string userId)
    {
        var (account, level) = (entry.Account, LevelOf(entry.Xp));
        var (key, name) = RankOf(level);
        return new LeaderboardEntry
        {
            UserId = account.Id, Username = account.Username, AvatarPreset = account.AvatarPreset, CustomAvatarJpeg = Bytes(account.CustomAvatar),
            IsVip = account.IsVip, Rank = entry.Rank, Level = level, TotalXp = entry.Xp, IsCurrentUser = account.Id == userId,
            RankName = name, RankKey = key, MaximumLevel = level == MaxLevel, XpInLevel = entry.Xp - LevelStart(level),
            XpForNextLevel = level == MaxLevel ? 0 : LevelStart(level + 1) - LevelStart(level), EasterEggs = { entry.Eggs },
        };
    }

    private sealed class Release(Action action) : IDisposable
    {
        private int _done;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0) action();
        }
    }
}
