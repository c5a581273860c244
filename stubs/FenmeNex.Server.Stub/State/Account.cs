using FenmeNex.Contracts.Administration;

namespace FenmeNex.Server.Stub.State;

/// <summary>One member, as the stand-in keeps it in memory. Guarded by the store's lock.</summary>
public sealed class Account
{
    public required string Id, Email, Username;
    public required byte[] PasswordSalt, PasswordHash;
    public DateTimeOffset CreatedAt, LastSeen, LoginLockedUntil;
    public bool Verified;
    public int FailedLogins;

    /// <summary>User or moderator; the administrator is whoever has the administrator e-mail.</summary>
    public ApplicationRole GrantedRole;
    public bool ManualVip, PatreonLinked, PatreonVip;
    public bool IsVip => ManualVip || PatreonVip;

    public int AvatarPreset = 1;
    public byte[] CustomAvatar = [];
    public DateTimeOffset UsernameChangeAt, PhotoChangeAt, LastPatreonLink;
    public readonly List<DateTimeOffset> ProfileCalls = [];

    public int Xp, DailyXp, WatchedMinutes;
    public DateOnly DailyDay;
    public DateTimeOffset LastCheckpoint, LastInteraction;
    public readonly List<string> Eggs = [];
    public readonly HashSet<string> AcknowledgedEggs = [];

    public DateTimeOffset? BannedUntil;
    public string BanReason = "", PublisherKeyHash = "";
    public int BanMinutes;
    public DateTimeOffset MutedUntil;
}
