/*
 * Represents one pit stop as a bindable row. Identity, lap and stop texts are fixed at creation,
 * while duration, lane time and both tyre compounds raise change notifications when set.
 * ApplyTyres takes a PitStopEvent and updates only the tyre sides it specifies, mapping each
 * compound to a letter and brush through PitDriverViewModel.TyreVisual.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FenmeNex.Contracts.Timing;
using Microsoft.UI.Xaml.Media;

namespace FenmeNex.Client.Modules.PitStops;

/// <summary>One pit stop, with the compounds fitted before and after.</summary>
public sealed class PitStopRecordViewModel : ObservableObject
{
    public required int DriverNumber { get; init; }
    public required string Code { get; init; }
    public required string HeadshotUri { get; init; }
    public required string LapText { get; init; }

    /// <summary>
    /// These are required, yet settable through SetProperty: the initializer must supply a value,
    /// and later assignments notify bound views of the change.
    /// </summary>
    public required string DurationText { get => _durationText; set => SetProperty(ref _durationText, value); }
    public required string LaneTimeText { get => _laneTimeText; set => SetProperty(ref _laneTimeText, value); }
    public required string StopText { get; init; }
    public required string TyreBeforeLetter { get => _tyreBeforeLetter; set => SetProperty(ref _tyreBeforeLetter, value); }
    public required SolidColorBrush TyreBeforeBrush { get => _tyreBeforeBrush; set => SetProperty(ref _tyreBeforeBrush, value); }
    public required string TyreAfterLetter { get => _tyreAfterLetter; set => SetProperty(ref _tyreAfterLetter, value); }
    public required SolidColorBrush TyreAfterBrush { get => _tyreAfterBrush; set => SetProperty(ref _tyreAfterBrush, value); }
    public bool IsFastStop { get; init; }

    private string _durationText = "", _laneTimeText = "";
    private string _tyreBeforeLetter = "–", _tyreAfterLetter = "–";
    private SolidColorBrush _tyreBeforeBrush = new(), _tyreAfterBrush = new();

    /// <summary>
    /// Update the tyre fields in place.
    /// </summary>
    public void ApplyTyres(PitStopEvent stop)
    {
        // An Unspecified compound leaves the current letter and brush untouched, so an event
        // without tyre data cannot blank values already shown. Each side is checked separately.
        if (stop.TyreBefore != TyreCompound.Unspecified)
        {
            // Letter and brush come from one TyreVisual call and are assigned together through a
            // tuple, so they always describe the same compound.
            var before = PitDriverViewModel.TyreVisual(stop.TyreBefore);
            (TyreBeforeLetter, TyreBeforeBrush) = (before.Letter, before.Brush);
        }
        if (stop.TyreAfter != TyreCompound.Unspecified)
        {
            var after = PitDriverViewModel.TyreVisual(stop.TyreAfter);
            (TyreAfterLetter, TyreAfterBrush) = (after.Letter, after.Brush);
        }
    }
}
