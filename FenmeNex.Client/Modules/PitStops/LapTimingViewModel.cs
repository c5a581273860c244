/*
 * Holds one immutable row of preformatted lap and sector texts, a personal-best flag and
 * per-sector brushes, all set once through required init properties.
 */
using Microsoft.UI.Xaml.Media;

namespace FenmeNex.Client.Modules.PitStops;

/// <summary>One line of the Timing tab's lap log.</summary>
public sealed class LapTimingViewModel
{
    public required string LapText { get; init; }
    public required string TimeText { get; init; }
    public required bool IsPersonalBest { get; init; }
    public required string Sector1Text { get; init; }
    public required string Sector2Text { get; init; }
    public required string Sector3Text { get; init; }
    /// <summary>
    /// Each sector has its own brush, so the three sector cells can be coloured independently.
    /// </summary>
    public required SolidColorBrush Sector1Brush { get; init; }
    public required SolidColorBrush Sector2Brush { get; init; }
    public required SolidColorBrush Sector3Brush { get; init; }
}
