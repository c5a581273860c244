using FenmeNex.Contracts.Timing;
using Severity = FenmeNex.Contracts.Timing.RaceControlSeverity;
using Type = FenmeNex.Contracts.Timing.RaceControlFeedType;

namespace FenmeNex.Server.Stub.Race;

/// <summary>Race-control feed of a race: flags, retirements, a contact and its decision, team radios.</summary>
public sealed partial class RacePlan
{
    private static readonly string[] Radios =
    [
        "On reste dehors, les pneus tiennent.", "Gestion des pneus, on lève un peu le pied.",
        "Écart stable derrière, continue comme ça.", "Plan B, je répète, plan B.",
        "Les freins arrière chauffent, fais attention.", "Je n'ai plus d'adhérence à l'arrière !",
    ];

    private List<FeedEvent> BuildFeed(Random random, List<(Car Car, int Lap, double Fraction, TrackFlag Kind)> incidents)
    {
        var feed = new List<FeedEvent>();
        void Add(double time, Type type, Severity severity, Car? car, string title, string message, string status = "", int radioMs = 0) =>
            feed.Add(new(time, type, severity, Math.Max(1, LapAt(time)), car?.Driver.Number ?? 0, title, message, status, radioMs));
        Car? Running(double time) => _cars.Where(car => car.RetireAt > time && car.FinishAt > time).MaxBy(_ => random.Next());
        var leader = _cars.MinBy(car => car.FinishAt)!.Driver;
        foreach (var (time, flag) in FlagChanges)
        {
            var (title, message, label, severity) = flag switch
            {
                TrackFlag.Green when time == 0 => ("Départ", "Feux éteints : la course est lancée !", "GREEN", Severity.Info),
                TrackFlag.Green => ("Drapeau vert", "Piste dégagée, la course reprend.", "GREEN", Severity.Info),
                TrackFlag.Yellow => ("Drapeau jaune", $"Drapeau jaune au virage {random.Next(1, 17)}.", "YELLOW", Severity.Warning),
                TrackFlag.DoubleYellow => ("Double drapeau jaune", "Voiture immobilisée en piste.", "DOUBLE YELLOW", Severity.Warning),
                TrackFlag.Vsc => ("Virtual safety car", "VSC déployée : respectez le temps delta.", "VIRTUAL SAFETY CAR", Severity.Warning),
                TrackFlag.Safety => ("Safety car", "Safety car déployée, dépassements interdits.", "SAFETY CAR", Severity.Danger),
                _ => ("Drapeau à damier", $"{leader.Name} franchit la ligne en tête !", "CHEQUERED", Severity.Info),
            };
            Add(time, Type.Flag, severity, null, title, message, label);
        }
        foreach (var (car, _, _, _) in incidents)
        {
            Add(car.RetireAt, Type.Incident, Severity.Warning, car, "Abandon", $"{car.Driver.Code} s'immobilise au virage {random.Next(1, 17)} : abandon.");
        }
        var contact = LeaderCrossing(random.Next(2, Laps - 2)) + 25;
        if (random.NextDouble() < 0.6 && Running(contact) is { } first && Running(contact) is { } second && first != second)
        {
            var (a, b) = (first.Driver.Code, second.Driver.Code);
            Add(contact, Type.Incident, Severity.Notice, first, "Incident noté", $"Contact entre {a} et {b} au virage {random.Next(1, 17)}, sous investigation.");
            first.Penalty = random.NextDouble() < 0.5 ? 5 : 0;
            if (first.Penalty > 0) Add(contact + 90, Type.Decision, Severity.Warning, first, "Pénalité", $"Pénalité de 5 secondes pour {a} : collision provoquée.");
            else Add(contact + 90, Type.Decision, Severity.Info, first, "Aucune action", $"Contact {a}/{b} : aucune action supplémentaire.");
            Add(LeaderFinish + 30, Type.CommitteeInterventionCall, Severity.Notice, first, "Convocation", $"{a} et {b} sont convoqués chez les commissaires.");
        }
        for (var index = Laps / 2; index > 0; index--)
        {
            var time = 20 + random.NextDouble() * (LeaderFinish - 40);
            if (Running(time) is { } car) Add(time, Type.Radio, Severity.Info, car, $"Radio {car.Driver.Code}", Radios[random.Next(Radios.Length)], "", random.Next(1800, 4800));
        }
        foreach (var car in _cars)
        {
            foreach (var pit in car.Pits.Values.Where(pit => pit.Time > 0 && pit.Time < Math.Min(LeaderFinish, car.RetireAt) && random.NextDouble() < 0.5))
            {
                Add(pit.Time - pit.Lane - 15, Type.Radio, Severity.Info, car, $"Radio {car.Driver.Code}",
                    $"Box, box. On passe en {(pit.After == TyreCompound.Hard ? "durs" : "mediums")}.", "", random.Next(1500, 2600));
            }
        }
        return feed.OrderBy(item => item.Time).ToList();
    }
}
