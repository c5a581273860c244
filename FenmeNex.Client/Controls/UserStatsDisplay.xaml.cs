using Microsoft.UI.Xaml.Controls;

namespace FenmeNex.Client.Controls;

/// <summary>
/// Online and registered user counts (already formatted by the caller).
/// </summary>
public sealed partial class UserStatsDisplay : UserControl
{
    public UserStatsDisplay() => InitializeComponent();

    /// <summary>
    /// The setters write straight to the text blocks, and values appear exactly as given.
    /// </summary>
    public string OnlineText { get => OnlineValue.Text; set => OnlineValue.Text = value; }

    public string TotalText { get => TotalValue.Text; set => TotalValue.Text = value; }
}
