/*
 * Keeps the live-stream paddock in memory, with at most one open session. The session holds who
 * unlocked the code, who is admitted with a last-seen time, an ordered waiting queue, the last 200
 * chat messages, warning counts and each sender's recent send times. Every public method runs
 * under the `_gate` lock, and access requires an open session, no active ban, and either staff
 * rank or an unlocked code. JoinQueue is polled: each call refreshes the caller's timestamp, while
 * Cleanup drops lapsed entries and Promote moves the head of the queue into free places. State
 * builds each caller's view of the session. Chat, moderation and session end publish
 * PaddockEvents, some of them only to the sanctioned member, and a ban or the end of the session
 * completes the matching event streams.
 */
using FenmeNex.Contracts.Paddock;
using Grpc.Core;

namespace FenmeNex.Server.Stub.State;

/// <summary>
/// Paddock Diffusion: one session at a time, opened by the staff with an access code that members unlock it with
/// (staff get in without); admission bounded by the capacity, VIPs queued ahead of the others; chat with warnings
/// (the third mutes for 5 minutes), mutes and bans. There is no video ingest: the stream is always offline.
/// </summary>
public sealed partial class StubStore
{
    public static readonly TimeSpan AdmittedTimeout = TimeSpan.FromSeconds(45), WaitingTimeout = TimeSpan.FromSeconds(15);
    private readonly int _capacity;
    private int _messageCount;
    private PaddockSession? _paddock;
    private readonly Dictionary<string, List<DateTimeOffset>> _unlockAttempts = new();

    private sealed class PaddockSession(string id, string code, DateTimeOffset started)
    {
        public readonly string Id = id, Code = code;
        public readonly DateTimeOffset Started = started;
        public readonly HashSet<string> Unlocked = [];
        public readonly Dictionary<string, DateTimeOffset> Admitted = new();
        public readonly List<(string UserId, DateTimeOffset Seen)> Queue = [];
        public readonly List<ChatMessage> Messages = [];
        public readonly Dictionary<string, int> Warnings = new();
        public readonly Dictionary<string, List<DateTimeOffset>> Sent = new();
        public Prediction? Prediction;
    }

    public PaddockState GetPaddockState(string userId)
    {
        lock (_gate) return State(User(userId));
    }

    public bool HasPaddockAccess(string userId, bool vip = false)
    {
        lock (_gate) return _accounts.TryGetValue(userId, out var account) && HasAccess(account) && (!vip || account.IsVip || IsStaff(account));
    }

    /// <summary>Five wrong codes a minute at most; a banned member stays out.</summary>
    public PaddockActionResponse Unlock(string userId, string code)
    {
        lock (_gate)
        {
            var account = User(userId);
            var attempts = Recent(_unlockAttempts, userId, TimeSpan.FromMinutes(1));
            if (Banned(account)) return Action(account, false, BanText(account));
            if (attempts.Count >= 5) return Action(account, false, "Trop d’essais : réessaie dans une minute.");
            if (_paddock is null || !string.Equals(code.Trim(), _paddock.Code, StringComparison.OrdinalIgnoreCase))
            {
                attempts.Add(Now);
                return Action(account, false, "Code invalide.");
            }
            _paddock.Unlocked.Add(account.Id);
            AwardEgg(account, "paddock-insider");
            return Action(account, true, "Accès ouvert.");
        }
    }

    public PaddockActionResponse CreateSession(string userId, string accessCode)
    {
        var code = accessCode.Trim();
        lock (_gate)
        {
            var account = RequireStaff(userId);
            if (code.Length is < 3 or > 32 || code.Any(char.IsControl)) return Action(account, false, "Choisis un code d’accès de 3 à 32 caractères.");
            if (_paddock is not null) return Action(account, false, "Une séance est déjà ouverte.");
            _paddock = new PaddockSession("paddock-" + Token()[..10], code, Now);
            return Action(account, true, "Séance ouverte. Partage le code d’accès aux spectateurs.");
        }
    }

    /// <summary>Refunds a running prediction, tells every viewer, and closes their event streams.</summary>
    public PaddockActionResponse EndSession(string userId)
    {
        lock (_gate)
        {
            var account = RequireStaff(userId);
            if (_paddock is null) return Action(account, false, "Aucune séance n’est ouverte.");
            if (_paddock.Prediction is { Status: PredictionStatus.Open or PredictionStatus.Locked } prediction)
            {
                Refund(prediction);
                ManagedPredictions.Publish(Snapshot(prediction, null));
                PaddockEvents.Publish(new PaddockEvent { Type = PaddockEventType.PredictionSessionEnded });
            }
            PaddockEvents.Publish(new PaddockEvent { Type = PaddockEventType.SessionEnded, State = new PaddockState() });
            PaddockEvents.Complete(_ => true);
            _paddock = null;
            return Action(account, true, "Séance terminée.");
        }
    }

    public PublisherCredentials RotatePublisherKey(string userId)
    {
        lock (_gate)
        {
            var account = RequireStaff(userId);
            if (_paddock is null) return new PublisherCredentials { Message = "Ouvre d’abord une séance." };
            var key = "fnx_live_" + Token();
            account.PublisherKeyHash = Hash(key);
            return new PublisherCredentials
            {
                Success = true, StreamKey = key,
                Message = "Nouvelle clé générée, l’ancienne ne fonctionne plus. Ce serveur de démonstration ne reçoit pas de vidéo : le direct reste hors ligne.",
            };
        }
    }

    /// <summary>Admitted while under capacity (staff always); otherwise queued, VIPs ahead of the others.
    /// Admission lapses 45 s after the last call, a place in the queue 15 s after.</summary>
    public PaddockState JoinQueue(string userId)
    {
        lock (_gate)
        {
            var account = RequireAccess(userId);
            var session = _paddock!;
            Cleanup(session);
            var index = session.Queue.FindIndex(item => item.UserId == userId);
            if (session.Admitted.ContainsKey(userId) || IsStaff(account)
                || (index < 0 && session.Queue.Count == 0 && session.Admitted.Count < _capacity))
            {
                if (index >= 0) session.Queue.RemoveAt(index);
                session.Admitted[userId] = Now;
            }
            else if (index >= 0) session.Queue[index] = (userId, Now);
            else
            {
                var firstOther = account.IsVip ? session.Queue.FindIndex(item => !_accounts[item.UserId].IsVip) : -1;
                session.Queue.Insert(firstOther >= 0 ? firstOther : session.Queue.Count, (userId, Now));
            }
            Promote(session);
            return State(account);
        }
    }

    public PaddockState LeaveQueue(string userId)
    {
        lock (_gate)
        {
            if (_paddock is { } session) Dismiss(session, userId);
            return State(User(userId));
        }
    }

    public ChatMessageList ListMessages(string userId, long afterUnix)
    {
        lock (_gate)
        {
            RequireAccess(userId);
            return new ChatMessageList { Messages = { _paddock!.Messages.Where(item => item.CreatedAtUnix > afterUnix).TakeLast(100).Select(item => item.Clone()) } };
        }
    }

    /// <summary>1 to 300 characters, no control characters, not while muted, at most one a second and five per 10 s.</summary>
    public ChatActionResponse SendMessage(string userId, string text)
    {
        var body = text.Trim();
        lock (_gate)
        {
            var account = RequireAccess(userId);
            var sent = Recent(_paddock!.Sent, userId, TimeSpan.FromSeconds(10));
            var problem = body.Length is < 1 or > 300 ? "Ton message doit contenir de 1 à 300 caractères."
                : body.Any(char.IsControl) ? "Ton message contient des caractères non autorisés."
                : Now < account.MutedUntil ? $"Tu es muet dans le chat encore {(int)Math.Ceiling((account.MutedUntil - Now).TotalMinutes)} min."
                : sent.Count >= 5 || sent.Any(time => Now - time < TimeSpan.FromSeconds(1)) ? "Doucement : attends un instant avant d’envoyer un autre message."
                : null;
            if (problem is not null) return new ChatActionResponse { Message = problem };
            sent.Add(Now);
            var (rankKey, rankName) = RankOf(LevelOf(account.Xp));
            var message = new ChatMessage
            {
                MessageId = "m" + ++_messageCount, UserId = account.Id, Username = account.Username, Body = body,
                CreatedAtUnix = Now.ToUnixTimeSeconds(), IsAdministrator = IsAdmin(account), IsModerator = Rank(account) == 1,
                IsVip = account.IsVip, ExperienceRankKey = rankKey, ExperienceRankName = rankName, EasterEggs = { account.Eggs },
            };
            _paddock.Messages.Add(message);
            if (_paddock.Messages.Count > 200) _paddock.Messages.RemoveAt(0);
            PaddockEvents.Publish(new PaddockEvent { Type = PaddockEventType.ChatMessageCreated, ChatMessage = message.Clone() });
            return new ChatActionResponse { Success = true, Message = "Message envoyé.", ChatMessage = message.Clone() };
        }
    }

    /// <summary>
    /// Who may sanction whom, as the client's ChatModerationPresentation: staff only, never oneself, only a lower
    /// rank (administrator 2 › moderator 1 › member 0); staff may always delete their own messages. A reason is
    /// required; mutes and bans last 1 minute to 365 days, a ban may be permanent and closes the paddock to the member.
    /// </summary>
    public ChatActionResponse Moderate(string userId, ModerateChatRequest request)
    {
        lock (_gate)
        {
            var actor = RequireAccess(userId);
            if (!IsStaff(actor)) throw Fail(StatusCode.PermissionDenied, "Action réservée à la modération.");
            var session = _paddock!;
            var message = session.Messages.FirstOrDefault(item => item.MessageId == request.MessageId);
            var action = request.Action;
            var permanent = action == ChatModerationAction.Ban && request.Permanent;
            ChatActionResponse Refuse(string text) => new() { Message = text };
            if (!_accounts.TryGetValue(request.TargetUserId.Length > 0 ? request.TargetUserId : message?.UserId ?? "", out var target))
            {
                return Refuse("Membre introuvable.");
            }
            var outranked = Rank(actor) <= Rank(target);
            if (action == ChatModerationAction.Delete)
            {
                if (message is null) return Refuse("Message introuvable.");
                if (message.Deleted) return Refuse("Message déjà supprimé.");
                if (message.UserId != actor.Id && outranked) return Refuse("Compte protégé : rang identique ou supérieur.");
                message.Deleted = true;
                message.Body = "";
                PaddockEvents.Publish(new PaddockEvent { Type = PaddockEventType.ChatMessageUpdated, ChatMessage = message.Clone() });
                return new ChatActionResponse { Success = true, Message = "Message supprimé", ChatMessage = message.Clone() };
            }
            if (action is not (ChatModerationAction.Warn or ChatModerationAction.Mute or ChatModerationAction.Ban))
            {
                throw Fail(StatusCode.InvalidArgument, "Action de modération inconnue.");
            }
            if (target == actor) return Refuse("Tu ne peux pas te sanctionner toi-même.");
            if (outranked) return Refuse("Compte protégé : rang identique ou supérieur.");
            if (request.Reason.Trim().Length is < 1 or > 200) return Refuse("Indique un motif (200 caractères au maximum).");
            if (action != ChatModerationAction.Warn && !permanent && request.DurationMinutes is < 1 or > 525_600)
            {
                return Refuse("Choisis une durée entière entre 1 minute et 365 jours.");
            }
            var notice = new ChatSanctionNotice
            {
                TargetUserId = target.Id, Action = action, Reason = request.Reason.Trim(),
                DurationMinutes = permanent ? 0 : request.DurationMinutes,
            };
            var done = $"Mute de {request.DurationMinutes} min appliqué";
            if (action == ChatModerationAction.Warn)
            {
                notice.WarningCount = session.Warnings[target.Id] = session.Warnings.GetValueOrDefault(target.Id) + 1;
                notice.AutomaticMute = notice.WarningCount >= 3;
                notice.DurationMinutes = notice.AutomaticMute ? 5 : 0;
                done = notice.AutomaticMute ? "Troisième avertissement : mute automatique de 5 minutes" : "Avertissement envoyé";
                if (notice.AutomaticMute) session.Warnings[target.Id] = 0;
            }
            if (action == ChatModerationAction.Mute || notice.AutomaticMute)
            {
                target.MutedUntil = Now.AddMinutes(notice.DurationMinutes);
                notice.ExpiresAtUnix = target.MutedUntil.ToUnixTimeSeconds();
            }
            if (action == ChatModerationAction.Ban)
            {
                target.BannedUntil = permanent ? DateTimeOffset.MaxValue : Now.AddMinutes(request.DurationMinutes);
                (target.BanReason, target.BanMinutes) = (notice.Reason, notice.DurationMinutes);
                notice.ExpiresAtUnix = permanent ? 0 : target.BannedUntil.Value.ToUnixTimeSeconds();
                session.Unlocked.Remove(target.Id);
                Dismiss(session, target.Id);
                done = permanent ? "Bannissement définitif appliqué" : $"Bannissement de {request.DurationMinutes} min appliqué";
            }
            var type = action == ChatModerationAction.Ban ? PaddockEventType.AccessChanged : PaddockEventType.Unknown;
            PaddockEvents.Publish(new PaddockEvent { Type = type, Sanction = notice }, id => id == target.Id);
            if (action == ChatModerationAction.Ban) PaddockEvents.Complete(id => id == target.Id);
            return new ChatActionResponse { Success = true, Message = done, ChatMessage = message?.Clone() };
        }
    }

    public ChatIdentity ChatIdentity(string userId, string otherId)
    {
        lock (_gate)
        {
            RequireAccess(userId);
            return _accounts.TryGetValue(otherId, out var other)
                ? new ChatIdentity { UserId = other.Id, AvatarPreset = other.AvatarPreset, CustomAvatarJpeg = Bytes(other.CustomAvatar) }
                : throw Fail(StatusCode.NotFound, "Membre introuvable.");
        }
    }

    private PaddockState State(Account account)
    {
        var state = new PaddockState
        {
            CurrentUserId = account.Id, IsAdministrator = IsAdmin(account), CanModerate = IsStaff(account),
            TargetConcurrentViewers = _capacity, Banned = Banned(account),
        };
        if (state.Banned)
        {
            state.BanReason = account.BanReason;
            state.BanExpiresAtUnix = account.BannedUntil == DateTimeOffset.MaxValue ? 0 : account.BannedUntil!.Value.ToUnixTimeSeconds();
            state.BanDurationMinutes = account.BanMinutes;
        }
        if (_paddock is not { } session) return state;
        Cleanup(session);
        state.SessionActive = true;
        state.StartedAtUnix = session.Started.ToUnixTimeSeconds();
        state.ConnectedClients = session.Admitted.Count;
        state.QueueLength = session.Queue.Count;
        if (!HasAccess(account)) return state;
        var index = session.Queue.FindIndex(item => item.UserId == account.Id);
        state.AccessGranted = true;
        state.SessionId = session.Id;
        state.CanUseVipModules = account.IsVip || IsStaff(account);
        state.AdmissionGranted = session.Admitted.ContainsKey(account.Id);
        state.WaitingForAdmission = index >= 0;
        state.QueuePosition = index + 1;
        state.VipPriority = index >= 0 && account.IsVip;
        return state;
    }

    private PaddockActionResponse Action(Account account, bool success, string message) =>
        new() { Success = success, Message = message, State = State(account) };

    private bool HasAccess(Account account) =>
        _paddock is not null && !Banned(account) && (IsStaff(account) || _paddock.Unlocked.Contains(account.Id));

    private bool Banned(Account account) => account.BannedUntil is { } until && Now < until;

    private static string BanText(Account account) => (account.BannedUntil == DateTimeOffset.MaxValue
        ? "Tu es banni définitivement de Paddock Diffusion."
        : $"Tu es banni de Paddock Diffusion jusqu’au {account.BannedUntil:dd/MM/yyyy HH:mm} (UTC).") + $" Motif : {account.BanReason}";

    private int Rank(Account account) => IsAdmin(account) ? 2 : IsStaff(account) ? 1 : 0;

    private Account RequireStaff(string userId) =>
        User(userId) is var account && IsStaff(account) ? account : throw Fail(StatusCode.PermissionDenied, "Réservé à la régie.");

    private Account RequireAccess(string userId)
    {
        var account = User(userId);
        if (_paddock is null) throw Fail(StatusCode.NotFound, "Aucune séance n’est ouverte.");
        return HasAccess(account) ? account : throw Fail(StatusCode.PermissionDenied, "Accès au paddock requis.");
    }

    private void Cleanup(PaddockSession session)
    {
        foreach (var id in session.Admitted.Where(pair => Now - pair.Value > AdmittedTimeout).Select(pair => pair.Key).ToList())
        {
            session.Admitted.Remove(id);
        }
        session.Queue.RemoveAll(item => Now - item.Seen > WaitingTimeout);
        Promote(session);
    }

    private void Dismiss(PaddockSession session, string userId)
    {
        session.Admitted.Remove(userId);
        session.Queue.RemoveAll(item => item.UserId == userId);
        Promote(session);
    }

    private void Promote(PaddockSession session)
    {
        for (; session.Queue.Count > 0 && session.Admitted.Count < _capacity; session.Queue.RemoveAt(0))
        {
            session.Admitted[session.Queue[0].UserId] = Now;
        }
    }

    private void NotifyAccessChanged(Account account) =>
        PaddockEvents.Publish(new PaddockEvent { Type = PaddockEventType.AccessChanged }, id => id == account.Id);

    private List<DateTimeOffset> Recent(Dictionary<string, List<DateTimeOffset>> log, string key, TimeSpan window)
    {
        var list = log.TryGetValue(key, out var existing) ? existing : log[key] = [];
        list.RemoveAll(time => Now - time >= window);
        return list;
    }
}
