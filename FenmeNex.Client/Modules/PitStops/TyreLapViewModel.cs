using Microsoft.UI.Xaml.Media;

namespace FenmeNex.Client.Modules.PitStops;

/// <summary>One finished lap with the compound it was run on.</summary>
public sealed class TyreLapViewModel
{
    /// <summary>
    /// All three must be set when built; rows are immutable afterwards.
    /// </summary>
    public required string LapText { get; init; }
    public required string CompoundLetter { get; init; }
    public required SolidColorBrush CompoundBrush { get; init; }
}
