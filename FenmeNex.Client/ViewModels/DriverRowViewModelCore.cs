/*
 * Mirrors DriverRowViewModel's row state using only strings, numbers and bools, with no image
 * property, and adds Code, FullName and TeamName, which start empty. The CommunityToolkit.Mvvm
 * generator turns every attributed field into a public property that notifies on change. The
 * shared fields use the same starting values as DriverRowViewModel, so a fresh instance of either
 * type shows the same defaults.
 */
#nullable enable

namespace FenmeNex.Client.ViewModels;

public partial class DriverRowViewModelCore
{
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _code = "";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _fullName = "";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _teamName = "";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private int _driverNumber;
/// <summary>
/// Initialised from ColorHelpers.TeamColorHexFor(null), the same call DriverRowViewModel uses, so
/// both start with the helper's result for no team.
/// </summary>
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _teamColorHex = global::FenmeNex.Client.ColorHelpers.TeamColorHexFor(null);
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _gapToLeader = "";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _interval = "";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _gapDisplayText = "";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private int _positionDelta = 0;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _tyreCompoundLetter = "?";
/// <summary>
/// The tyre colour is a hex string starting at #4A4A4A, paired with the ? letter until a compound
/// is set.
/// </summary>
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _tyreColorHex = "#4A4A4A";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private bool _isFollowed;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _positionDeltaOpacity;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private bool _isSelected;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _contentOpacity = 1.0;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private string _positionDeltaText = "=";
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private bool _hasPositionDelta;
/// <summary>
/// Layout values are plain doubles, with font sizes running from 40 for position down to 16 for
/// team name. None is derived from another, so scaling a row means setting each one.
/// </summary>
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _rowHeight = 100;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _portraitSize = 92;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _positionFontSize = 40;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _driverFontSize = 26;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _teamFontSize = 16;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _gapFontSize = 28;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _deltaFontSize = 18;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private double _teamMaxWidth = 240;
[global::CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
private bool _showTeamName = true;
}
