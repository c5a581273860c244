using CommunityToolkit.Mvvm.ComponentModel;
using FenmeNex.Contracts.Timing;

using FenmeNex.Client.Core.Timing;
namespace FenmeNex.Client.Modules.Standings;

/// <summary>
/// Per-driver row state for the standings list. Change notifications let the
/// row react when the driver's Position changes.
/// </summary>
public partial class DriverRowViewModel : ObservableObject
{
    /// <summary>
    /// The gap cell text depends on the position, so a position change also refreshes
    /// GapDisplayText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GapDisplayText))]
    private int _position;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PositionDeltaText))]
    [NotifyPropertyChangedFor(nameof(HasPositionDelta))]
    private int _positionDelta;

    [ObservableProperty]
    private int _driverNumber;

    [ObservableProperty]
    private bool _isFollowed;

    [ObservableProperty]
    private double _positionDeltaOpacity;

    /// <summary>
    /// Arrow and number of places shown beside a changed position; empty when
    /// the position is unchanged.
    /// </summary>
    public string PositionDeltaText =>
        PositionDelta > 0 ? $"↑ {PositionDelta}" :
        PositionDelta < 0 ? $"↓ {Math.Abs(PositionDelta)}" :
        string.Empty;

    public bool HasPositionDelta => PositionDelta != 0;

    /// <summary>
    /// Finished is not out of race. It gets a status badge but keeps full opacity and its place
    /// among running rows.
    /// </summary>
    public bool IsOutOfRace => RaceStatus is
        DriverRaceStatus.Dnf or DriverRaceStatus.Dns or DriverRaceStatus.Dsq;

    public bool ShowsStatusBadge => RaceStatus is
        DriverRaceStatus.Dnf or DriverRaceStatus.Dns or
        DriverRaceStatus.Dsq or DriverRaceStatus.Finished;

    /// <summary>Field content remains legible while non-running rows receive clear receded treatment.</summary>
    public double ActiveContentOpacity => IsOutOfRace ? 0.38 : 1.0;

    [ObservableProperty]
    private string _code = "";

    [ObservableProperty]
    private string _fullName = "";

    [ObservableProperty]
    private string _teamName = "";

    [ObservableProperty]
    private string _headshotUri = "";

    /// <summary>Team color as a 6-char hex string (e.g. "3671C6"). No leading "#".</summary>
    [ObservableProperty]
    private string _teamColorHex = "808080";

    [ObservableProperty]
    private string _gapToLeader = "--";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GapDisplayText))]
    private string _interval = "--";

    /// <summary>
    /// Driver-specific gap cell text, derived from the position, the interval
    /// and the race status.
    /// </summary>
    public string GapDisplayText
        => TimingGapPresentation.Interval(Position, Interval, RaceStatus);

    [ObservableProperty]
    private string _bestLapTime = "--";

    [ObservableProperty]
    private string _tyreCompoundLetter = "-";

    /// <summary>Tyre compound color (hex). Gray if unavailable.</summary>
    [ObservableProperty]
    private string _tyreColorHex = "808080";

    [ObservableProperty]
    private double _rowHeight = 26.0;

    /// <summary>Side length of the driver portrait, in DIPs.</summary>
    [ObservableProperty]
    private double _portraitSize = 23.0;

    /// <summary>P-position number font size.</summary>
    [ObservableProperty]
    private double _positionFontSize = 13.0;

    /// <summary>Driver name (3-letter code) font size.</summary>
    [ObservableProperty]
    private double _driverFontSize = 10.0;

    /// <summary>Team name font size.</summary>
    [ObservableProperty]
    private double _teamFontSize = 8.0;

    /// <summary>Gap-to-leader font size.</summary>
    [ObservableProperty]
    private double _gapFontSize = 11.0;

    /// <summary>Position delta glyph and numeral font size.</summary>
    [ObservableProperty]
    private double _deltaFontSize = 7.0;

    /// <summary>Maximum team-name column width (truncate with ellipsis if longer).</summary>
    [ObservableProperty]
    private double _teamMaxWidth = 108.0;

    /// <summary>Off = hide the team name column entirely (more compact rows).</summary>
    [ObservableProperty]
    private bool _showTeamName = true;

    /// <summary>
    /// Session result state. Non-Running drivers stay in their classification
    /// place, while the UI swaps the gap cell to this status text.
    /// </summary>
    [ObservableProperty]
    private DriverRaceStatus _raceStatus = DriverRaceStatus.Running;

    /// <summary>
    /// These derived properties have no backing fields, so a status change must raise each one
    /// here. Any new status-dependent property needs adding to this list.
    /// </summary>
    partial void OnRaceStatusChanged(DriverRaceStatus value)
    {
        OnPropertyChanged(nameof(IsOutOfRace));
        OnPropertyChanged(nameof(ShowsStatusBadge));
        OnPropertyChanged(nameof(ActiveContentOpacity));
        OnPropertyChanged(nameof(GapDisplayText));
        OnPropertyChanged(nameof(StatusBadgeText));
        OnPropertyChanged(nameof(StatusColorHex));
    }

    public string StatusBadgeText => RaceStatus switch
    {
        DriverRaceStatus.Dnf => "DNF",
        DriverRaceStatus.Dns => "DNS",
        DriverRaceStatus.Dsq => "DSQ",
        DriverRaceStatus.Finished => "FIN",
        _ => string.Empty
    };

    public string StatusColorHex => RaceStatus switch
    {
        DriverRaceStatus.Dnf => "FF6961",
        DriverRaceStatus.Dns => "9BA3B2",
        DriverRaceStatus.Dsq => "BF5AF2",
        DriverRaceStatus.Finished => "32D583",
        _ => "FFFFFF"
    };

    /// <summary>
    /// Sets the new race position. Also seeds a transient delta so the row can
    /// render ↑N / ↓N before fading out.
    /// Returns true when a position change was recorded.
    /// </summary>
    public bool UpdatePosition(int newPosition, bool showDelta = true)
    {
        var previousPosition = Position;
        Position = newPosition;

        // A previous position of 0 or less means the row has not been placed yet, so the first
        // fill records no change and shows no arrow. An unchanged position also records nothing.
        if (previousPosition <= 0 || previousPosition == newPosition)
            return false;

        // The version still advances here, so a fade already running stops and cannot overwrite
        // the zeroed opacity.
        if (!showDelta)
        {
            PositionDelta = 0;
            PositionDeltaOpacity = 0;
            ++_positionChangeVersion;
            return true;
        }

        // A positive delta means places gained. For example, P5 to P3 gives 5 - 3 = 2, shown as "↑
        // 2".
        PositionDelta = previousPosition - newPosition;
        PositionDeltaOpacity = 1.0;

        // Every change bumps the version, and an older fade stops when it sees a newer one. A
        // second change therefore restarts the hold instead of being cleared early by the first.
        var version = ++_positionChangeVersion;
        _ = ClearPositionDeltaAsync(version);
        return true;
    }

    private int _positionChangeVersion;

    private async Task ClearPositionDeltaAsync(int version)
    {
        // Hold for 2.8 s visible, then fade linearly to 0 over 1 s using a
        // dedicated opacity property so the row's layout does not change when
        // the delta string disappears.
        await Task.Delay(TimeSpan.FromSeconds(2.8));
        const int frames = 20;
        const int frameDelayMs = 50;
        // Opacity steps through 19/20, 18/20 … 0, one step every 50 ms, which is about 1 s. The
        // loop exits as soon as another change bumps the version.
        for (var frame = frames - 1; frame >= 0 && version == _positionChangeVersion; frame--)
        {
            PositionDeltaOpacity = frame / (double)frames;
            await Task.Delay(TimeSpan.FromMilliseconds(frameDelayMs));
        }

        // Only the fade belonging to the latest change may clear the delta.
        if (version == _positionChangeVersion)
        {
            PositionDelta = 0;
            PositionDeltaOpacity = 0;
        }
    }
}
