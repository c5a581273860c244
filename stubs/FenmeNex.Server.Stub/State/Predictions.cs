using FenmeNex.Contracts.Paddock;
using Grpc.Core;

namespace FenmeNex.Server.Stub.State;

/// <summary>
/// Predictions: the staff open one at a time in the open session (the client's PredictionDraftValidator rules);
/// members who are not staff stake XP once, debited at once. Lock closes the stakes; cancel refunds them; settle
/// pays each winner its stake plus its share of the losing pool in proportion to its stake (10 XP when it was the
/// only participant), the profit doubled for a VIP. No credit lifts a balance past 3,200 XP.
/// </summary>
public sealed partial class StubStore
{
    private sealed class Prediction(string id, string title, List<string> choices, DateTimeOffset created)
    {
        public readonly string Id = id, Title = title;
        public readonly List<string> Choices = choices;
        public readonly DateTimeOffset Created = created;
        public readonly Dictionary<string, (int Choice, int Stake, int Payout)> Bets = new();
        public PredictionStatus Status;
        public int Winning;
        public long Revision = 1;
    }

    public PredictionSnapshot GetPrediction(string userId)
    {
        lock (_gate)
        {
            var account = User(userId);
            return HasAccess(account) || IsStaff(account)
                ? Snapshot(_paddock?.Prediction, account) : throw Fail(StatusCode.PermissionDenied, "Accès au paddock requis.");
        }
    }

    /// <summary>The running prediction for the management stream (staff only).</summary>
    public PredictionSnapshot? ManagedPrediction(string userId)
    {
        lock (_gate)
        {
            RequireStaff(userId);
            return _paddock?.Prediction is { } prediction ? Snapshot(prediction, null) : null;
        }
    }

    public PredictionSnapshot CreatePrediction(string userId, CreatePredictionRequest request)
    {
        var title = request.Title.Trim();
        var choices = request.Choices.Select(choice => choice.Trim()).Where(choice => choice.Length > 0).ToList();
        lock (_gate)
        {
            var account = RequireStaff(userId);
            if (_paddock is null) throw Fail(StatusCode.FailedPrecondition, "Ouvre d’abord une séance.");
            if (_paddock.Prediction?.Status is PredictionStatus.Open or PredictionStatus.Locked)
            {
                throw Fail(StatusCode.FailedPrecondition, "Un pari est déjà en cours : termine-le avant d’en ouvrir un autre.");
            }
            var problem = title.Length is < 1 or > 120 || title.Any(char.IsControl) ? "Saisis un titre de 1 à 120 caractères."
                : choices.Count is < 2 or > 8 ? "Ajoute de 2 à 8 réponses, avec une réponse par ligne."
                : choices.Any(choice => choice.Length > 60 || choice.Any(char.IsControl))
                    ? "Chaque réponse doit contenir au maximum 60 caractères, sans caractères de contrôle."
                : choices.Distinct(StringComparer.OrdinalIgnoreCase).Count() != choices.Count ? "Les réponses doivent être différentes."
                : null;
            if (problem is not null) throw Fail(StatusCode.InvalidArgument, problem);
            _paddock.Prediction = new Prediction("p" + Token()[..10], title, choices, Now);
            Broadcast(_paddock.Prediction);
            return Snapshot(_paddock.Prediction, account);
        }
    }

    public PredictionSnapshot PlacePrediction(string userId, PlacePredictionRequest request)
    {
        lock (_gate)
        {
            var account = RequireAccess(userId);
            var prediction = Current(request.PredictionId);
            var problem = IsStaff(account) ? "La régie ne peut pas miser."
                : prediction.Status != PredictionStatus.Open ? "Les mises sont fermées."
                : prediction.Bets.ContainsKey(account.Id) ? "Ta mise est déjà enregistrée."
                : request.Choice < 1 || request.Choice > prediction.Choices.Count ? "Réponse inconnue."
                : request.Stake < 1 ? "Mise minimale : 1 XP."
                : request.Stake > account.Xp ? "Solde XP insuffisant."
                : null;
            if (problem is not null) throw Fail(StatusCode.FailedPrecondition, problem);
            account.Xp -= request.Stake;
            prediction.Bets[account.Id] = (request.Choice, request.Stake, 0);
            Broadcast(prediction);
            return Snapshot(prediction, account);
        }
    }

    public PredictionSnapshot ManagePrediction(string userId, ManagePredictionRequest request)
    {
        lock (_gate)
        {
            var account = RequireStaff(userId);
            var prediction = Current(request.PredictionId);
            var running = prediction.Status is PredictionStatus.Open or PredictionStatus.Locked;
            if (request.Action == PredictionAction.Lock && prediction.Status == PredictionStatus.Open) prediction.Status = PredictionStatus.Locked;
            else if (request.Action == PredictionAction.Cancel && running) Refund(prediction);
            else if (request.Action == PredictionAction.Settle && running)
            {
                if (request.WinningChoice < 1 || request.WinningChoice > prediction.Choices.Count)
                {
                    throw Fail(StatusCode.InvalidArgument, "Choisis la réponse gagnante.");
                }
                Settle(prediction, request.WinningChoice);
            }
            else throw Fail(StatusCode.FailedPrecondition, running ? "Les mises ne sont plus ouvertes." : "Ce pari est déjà terminé.");
            Broadcast(prediction);
            return Snapshot(prediction, account);
        }
    }

    private Prediction Current(string id) => _paddock?.Prediction is { } prediction && prediction.Id == id
        ? prediction : throw Fail(StatusCode.NotFound, "Pari introuvable.");

    private void Refund(Prediction prediction)
    {
        prediction.Status = PredictionStatus.Refunded;
        prediction.Revision++;
        foreach (var (id, bet) in prediction.Bets.ToList()) Pay(prediction, id, bet.Stake);
    }

    private void Settle(Prediction prediction, int winning)
    {
        prediction.Status = PredictionStatus.Settled;
        prediction.Winning = winning;
        var winners = prediction.Bets.Where(pair => pair.Value.Choice == winning).ToList();
        var winningPool = winners.Sum(pair => (long)pair.Value.Stake);
        var losingPool = prediction.Bets.Values.Sum(bet => (long)bet.Stake) - winningPool;
        foreach (var (id, bet) in winners)
        {
            var profit = prediction.Bets.Count == 1 ? 10 : (int)(losingPool * bet.Stake / winningPool);
            Pay(prediction, id, bet.Stake + profit * (_accounts[id].IsVip ? 2 : 1));
        }
    }

    private void Pay(Prediction prediction, string userId, int xp)
    {
        prediction.Bets[userId] = prediction.Bets[userId] with { Payout = xp };
        _accounts[userId].Xp = Math.Min(MaxXp, _accounts[userId].Xp + xp);
    }

    private void Broadcast(Prediction prediction)
    {
        prediction.Revision++;
        var snapshot = Snapshot(prediction, null);
        ManagedPredictions.Publish(snapshot);
        PaddockEvents.Publish(new PaddockEvent { Type = PaddockEventType.PredictionUpdated, Prediction = snapshot });
    }

    /// <summary>The prediction as a viewer sees it (own stake, payout and balance); no viewer: the public part.</summary>
    private static PredictionSnapshot Snapshot(Prediction? prediction, Account? viewer)
    {
        var snapshot = new PredictionSnapshot { AvailableXp = viewer?.Xp ?? 0, IsVip = viewer?.IsVip ?? false };
        if (prediction is null) return snapshot;
        (snapshot.Id, snapshot.Title, snapshot.Status, snapshot.WinningChoice) = (prediction.Id, prediction.Title, prediction.Status, prediction.Winning);
        (snapshot.Revision, snapshot.CreatedAtUnixMs) = (prediction.Revision, prediction.Created.ToUnixTimeMilliseconds());
        snapshot.Participants = prediction.Bets.Count;
        snapshot.Pool = prediction.Bets.Values.Sum(bet => (long)bet.Stake);
        snapshot.Choices.AddRange(prediction.Choices.Select((label, index) => new PredictionChoice
        {
            Id = index + 1, Label = label, Participants = prediction.Bets.Values.Count(bet => bet.Choice == index + 1),
            Pool = prediction.Bets.Values.Where(bet => bet.Choice == index + 1).Sum(bet => (long)bet.Stake),
        }));
        if (viewer is not null && prediction.Bets.TryGetValue(viewer.Id, out var mine))
        {
            (snapshot.MyChoice, snapshot.MyStake, snapshot.MyPayout) = (mine.Choice, mine.Stake, mine.Payout);
        }
        return snapshot;
    }
}
