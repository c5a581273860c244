/*
 * Holds the display state for one driver in the pit stop module, bound through observable
 * properties. `From` builds it from a `Driver`, and three feeds then keep it current.
 * `ApplyTiming` sets position, lap times, the tyre and two rolling lap lists. `ApplyTelemetry`
 * fills live gauges and a capped speed history, skipping repeats. `ApplyPitStop` keeps durations
 * keyed by stop and lap, from which it derives the count, the last stop and the average.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;

namespace FenmeNex.Client.Modules.PitStops;

public partial class PitDriverViewModel : ObservableObject
{
    public int DriverNumber { get; init; }
    public string Code { get; init; } = "";
    public string FullName { get; init; } = "";
    public string TeamName { get; init; } = "";
    public string HeadshotUri { get; init; } = "";
    /// <summary>
    /// Gray until `From` replaces it with the parsed team colour.
    /// </summary>
    public SolidColorBrush TeamBrush { get; init; } = new(Colors.Gray);
    [ObservableProperty] private int _position;
    [ObservableProperty] private int _currentLap;
    [ObservableProperty] private string _lastLapTime = "--";
    [ObservableProperty] private string _bestLapTime = "--";
    [ObservableProperty] private string _tyreLetter = "–";
    [ObservableProperty] private string _tyreName = "Inconnu";
    [ObservableProperty] private string _tyreAgeText = "0 TOUR";
    [ObservableProperty] private SolidColorBrush _tyreBrush = new(Colors.Gray);
    /// <summary>
    /// `NotifyPropertyChangedFor` makes a change to `SpeedKph` also refresh `SpeedText`; throttle
    /// and brake below do the same for their text.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(SpeedText))] private double _speedKph;
    [ObservableProperty] private int _gear;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(ThrottleText))] private double _throttlePercent;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(BrakeText))] private double _brakePercent;
    [ObservableProperty] private int _rpm;
    [ObservableProperty] private string _drsText = "FERMÉ";
    [ObservableProperty] private int _pitCount;
    [ObservableProperty] private string _lastStopText = "AUCUN";
    [ObservableProperty] private string _lastStopLapText = "—";
    [ObservableProperty] private string _averageStopText = "—";
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private double _contentOpacity = 1;
    /// <summary>
    /// Keeps at most the 48 latest non-repeated speed samples, oldest first. A `Queue` raises no
    /// change events, so bound views must re-read it themselves.
    /// </summary>
    public Queue<double> SpeedHistory { get; } = new();
    public ObservableCollection<TyreLapViewModel> TyreLaps { get; } = [];
    public ObservableCollection<LapTimingViewModel> RecentLaps { get; } = [];

    /// <summary>
    /// Keying by stop and lap means a repeated event for the same stop overwrites its duration
    /// instead of adding another entry to the count and average.
    /// </summary>
    private readonly Dictionary<(int StopNumber, int LapNumber), double> _stopDurations = [];
    /// <summary>
    /// Starts at 0, so the first update for lap 1 adds a row, while an update reporting lap 0 adds
    /// none.
    /// </summary>
    private int _recordedLap;
    /// <summary>
    /// Null until the first timing update, so the first compound always sets the tyre visuals.
    /// </summary>
    private TyreCompound? _displayedCompound;
    private DriverTelemetryUpdate? _lastTelemetry;

    public string SpeedText => $"{SpeedKph:0}";
    public string ThrottleText => $"{ThrottlePercent:0}%";
    public string BrakeText => $"{BrakePercent:0}%";

    public static PitDriverViewModel From(Driver driver) => new()
    {
        DriverNumber = driver.DriverNumber,
        Code = driver.Code,
        FullName = driver.FullName,
        TeamName = driver.TeamName,
        HeadshotUri = $"ms-appx:///Assets/Drivers/{driver.Code}.png",
        TeamBrush = new SolidColorBrush(ParseColor(driver.TeamColorHex))
    };

    /// <summary>
    /// Accepts exactly six hex digits with no prefix. For example, "3671C6" gives 0x3671C6, and the
    /// shifts with byte truncation yield R 0x36, G 0x71, B 0xC6. Any other length, or non-hex text
    /// such as "#3671C6", falls back to gray.
    /// </summary>
    private static global::Windows.UI.Color ParseColor(string hex)
    {
        if (hex.Length == 6 && uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var value))
            return ColorHelper.FromArgb(255,
                (byte)(value >> 16),
                (byte)(value >> 8),
                (byte)value);

        return Colors.Gray;
    }

    public void ApplyTiming(TimingUpdate update)
    {
        Position = update.Position;
        CurrentLap = update.CurrentLap;
        LastLapTime = update.LastLapTime;
        BestLapTime = update.BestLapTime;
        // Pluralises only above one: 1 gives "1 TOUR", 3 gives "3 TOURS", and 0 stays "0 TOUR".
        TyreAgeText = $"{update.TyreAgeLaps} TOUR{(update.TyreAgeLaps > 1 ? "S" : "")}";
        ApplyTyre(update.TyreCompound);
        UpdateLapHistory(update);
        // Dims the content to 35% for drivers in the pit, retired or disqualified; every other
        // status shows at full opacity.
        ContentOpacity = update.RaceStatus is DriverRaceStatus.Pit
            or DriverRaceStatus.Retired
            or DriverRaceStatus.Dsq ? 0.35 : 1;
    }

    public void ApplyTelemetry(DriverTelemetryUpdate update)
    {
        // Ignore repeated samples so no duplicate notifications are fired.
        if (_lastTelemetry?.Equals(update) == true) return;
        _lastTelemetry = update;

        SpeedKph = update.SpeedKph;
        Gear = update.Gear;
        ThrottlePercent = update.ThrottlePercent;
        BrakePercent = update.BrakePercent;
        Rpm = update.Rpm;
        DrsText = update.DrsOpen ? "OUVERT" : "FERMÉ";
        // Enqueue first, then trim from the front so the queue never exceeds 48 entries.
        SpeedHistory.Enqueue(update.SpeedKph);
        while (SpeedHistory.Count > 48) SpeedHistory.Dequeue();
    }

    public void ApplyPitStop(PitStopEvent update)
    {
        _stopDurations[(update.StopNumber, update.LapNumber)] = update.StopDurationSeconds;
        // Takes the larger of the recorded stop count and the reported stop number. If stop 3
        // arrives without stops 1 and 2, the count shows 3, while the average below covers only
        // the one recorded duration.
        PitCount = Math.Max(_stopDurations.Count, update.StopNumber);
        LastStopText = $"{update.StopDurationSeconds:0.000} s";
        LastStopLapText = $"TOUR {update.LapNumber}";
        // The dictionary always holds the entry just written, so `Average` never sees an empty
        // sequence here.
        AverageStopText = $"{_stopDurations.Values.Average():0.000} s";
    }

    // Only re-create the tyre brushes when the compound actually changes.
    private void ApplyTyre(TyreCompound compound)
    {
        if (_displayedCompound == compound) return;
        _displayedCompound = compound;
        (TyreLetter, TyreName, TyreBrush) = TyreVisual(compound);
    }

    // Strategy shows the last nine laps: the oldest on the left, current on right.
    private void UpdateLapHistory(TimingUpdate update)
    {
        // `TyreVisual` creates new brushes on every call, even when the lap chip is not added.
        var (letter, _, brush) = TyreVisual(update.TyreCompound);
        // Compares label text, so a chip is added whenever the lap number differs from the newest
        // chip's. The list is then cut from the front to nine, oldest first.
        if (TyreLaps.Count == 0 || TyreLaps[^1].LapText != $"T{update.CurrentLap}")
        {
            TyreLaps.Add(new TyreLapViewModel
            {
                LapText = $"T{update.CurrentLap}",
                CompoundLetter = letter,
                CompoundBrush = brush
            });
            while (TyreLaps.Count > 9) TyreLaps.RemoveAt(0);
        }

        // One row per lap number, inserted at index 0 so the newest lap is first, and trimmed from
        // the end to four.
        if (_recordedLap == update.CurrentLap) return;
        _recordedLap = update.CurrentLap;

        RecentLaps.Insert(0, new LapTimingViewModel
        {
            LapText = $"TOUR {update.CurrentLap}",
            TimeText = update.LastLapTime,
            IsPersonalBest = update.LastLapTime == update.BestLapTime,
            Sector1Text = update.Sector1Time,
            Sector2Text = update.Sector2Time,
            Sector3Text = update.Sector3Time,
            Sector1Brush = SectorBrush(update.Sector1Status),
            Sector2Brush = SectorBrush(update.Sector2Status),
            Sector3Brush = SectorBrush(update.Sector3Status)
        });
        while (RecentLaps.Count > 4) RecentLaps.RemoveAt(RecentLaps.Count - 1);
    }

    /// <summary>
    /// Maps the overall best to purple, a personal best to green and slower to red; any other
    /// status gets yellow.
    /// </summary>
    private static SolidColorBrush SectorBrush(TimingSegmentStatus status) => status switch
    {
        TimingSegmentStatus.BestOverall =>
            new SolidColorBrush(ColorHelper.FromArgb(255, 191, 90, 242)),
        TimingSegmentStatus.PersonalBest =>
            new SolidColorBrush(ColorHelper.FromArgb(255, 48, 209, 88)),
        TimingSegmentStatus.Slower =>
            new SolidColorBrush(ColorHelper.FromArgb(255, 255, 69, 58)),
        _ => new SolidColorBrush(ColorHelper.FromArgb(255, 255, 214, 10))
    };

    /// <summary>
    /// Public so other views can reuse the same compound visuals; each call returns a fresh brush,
    /// and an unlisted compound gives a dash, "INCONNU" and gray.
    /// </summary>
    public static (string Letter, string Name, SolidColorBrush Brush) TyreVisual(TyreCompound compound) =>
        compound switch
        {
            TyreCompound.Soft => ("S", "SOFT", new(ColorHelper.FromArgb(255, 255, 69, 58))),
            TyreCompound.Medium => ("M", "MEDIUM", new(ColorHelper.FromArgb(255, 255, 214, 10))),
            TyreCompound.Hard => ("H", "HARD", new(ColorHelper.FromArgb(255, 242, 242, 247))),
            TyreCompound.Intermediate => ("I", "INTER", new(ColorHelper.FromArgb(255, 48, 209, 88))),
            TyreCompound.Wet => ("W", "WET", new(ColorHelper.FromArgb(255, 10, 132, 255))),
            _ => ("–", "INCONNU", new(Colors.Gray))
        };
}
