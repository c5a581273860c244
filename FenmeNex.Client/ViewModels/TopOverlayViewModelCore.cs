/*
 * Has the same top-overlay fields and defaults as TopOverlayViewModel, plus TitleFontSize, which
 * starts at 18 beside a Size of 34. Each field becomes a generated property that raises
 * PropertyChanged when it changes.
 */
#nullable enable

namespace FenmeNex.Client.ViewModels;

public partial class TopOverlayViewModelCore
{
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _raceStatus = "RACE --";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _circuitName = "---";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private int _currentLap = 0;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private int _totalLaps = 0;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _size = 34;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _titleFontSize = 18;
}
