/*
 * Holds the bottom overlay's display state as bindable properties. The CommunityToolkit.Mvvm
 * source generator turns each underscored field into a public property, for example _speedKph into
 * SpeedKph, whose setter raises PropertyChanged only when the new value differs from the old one.
 * The class must stay partial so the generated members can join it. Numeric readings and their
 * display strings are separate properties, and nothing here keeps a pair such as SpeedKph and
 * SpeedText in step, so whoever updates one must also set the other.
 */
#nullable enable

namespace FenmeNex.Client.ViewModels;

public partial class BottomOverlayViewModel
{
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private int _position;
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private int _currentLap;
    /// <summary>
    /// Lap times start as dash placeholders, so the view shows a fixed-shape blank until a real
    /// time is assigned.
    /// </summary>
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _lastLapTime = "--:--.---";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _bestLapTime = "--:--.---";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _tyreLetter = "?";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _tyreName = "Unknown";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _tyreAgeText = "Lap --";
    /// <summary>
    /// This is the only XAML-typed member. It starts null, so anything bound to it gets no brush
    /// until one is set.
    /// </summary>
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private global::Microsoft.UI.Xaml.Media.Brush? _tyreBrush;
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private int _speedKph;
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _speedText = "-- KM/H";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private int _gear;
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private int _throttlePercent;
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _throttleText = "0%";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private int _brakePercent;
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _brakeText = "No Brake";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private int _rpm;
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _drsText = "CLOSED";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private int _pitCount;
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _lastStopText = "--";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _lastStopLapText = "--";
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string _averageStopText = "--:--.--";
}
