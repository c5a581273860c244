/*
 * Shows up to seven distinct badge images chosen from a comma-separated key string, with each
 * badge's tooltip and accessible name taken from EasterEggPresentation. The control hides itself
 * when no key resolves. A change to Keys or BadgeSize rebuilds the badge images, while a size
 * change only re-lays out the existing badges into a grid whose column count depends on the
 * current width.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using FenmeNex.Client.Services.Experience;

namespace FenmeNex.Client.Controls;

public sealed class EasterEggBadges : UserControl
{
    /// <summary>
    /// Both properties share OnChanged, so changing either one rebuilds every badge image.
    /// </summary>
    public static readonly DependencyProperty KeysProperty = DependencyProperty.Register(nameof(Keys), typeof(string), typeof(EasterEggBadges), new PropertyMetadata("", OnChanged));
    public static readonly DependencyProperty BadgeSizeProperty = DependencyProperty.Register(nameof(BadgeSize), typeof(double), typeof(EasterEggBadges), new PropertyMetadata(24.0, OnChanged));
    private readonly Grid _grid = new()
    {
        ColumnSpacing = 4,
        RowSpacing = 4,
    };

    public string Keys { get => (string)GetValue(KeysProperty); set => SetValue(KeysProperty, value); }
    public double BadgeSize { get => (double)GetValue(BadgeSizeProperty); set => SetValue(BadgeSizeProperty, value); }
    public EasterEggBadges()
    {
        Content = _grid;
        // The control starts collapsed because no rebuild has run yet, and the empty default for
        // Keys yields no badges.
        Visibility = Visibility.Collapsed;
        SizeChanged += (_, _) => LayoutBadges();
    }

    private static void OnChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) => ((EasterEggBadges)sender).Rebuild();
    private void Rebuild()
    {
        _grid.Children.Clear();
        // Keys are not trimmed, so "a, b" gives "a" and " b". For "a,b,,a" the entries are "a" and
        // "b". Take(7) runs before the lookup, so unknown keys still use up places among the
        // seven.
        foreach (var key in (Keys ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct().Take(7))
        {
            var egg = EasterEggPresentation.Find(key);
            // Keys that EasterEggPresentation cannot find are skipped without creating a badge.
            if (egg is null) continue;
            var image = new Image
            {
                Source = EasterEggPresentation.Badge(key),
                Width = BadgeSize,
                Height = BadgeSize,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            ToolTipService.SetToolTip(image, $"{egg.Name} — {egg.Description}");
            AutomationProperties.SetName(image, egg.Name);
            _grid.Children.Add(image);
        }
        // The control collapses when no key resolved, so an empty badge list takes no space.
        Visibility = _grid.Children.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        // Positions must be reassigned here, because the grid's children were just replaced.
        LayoutBadges();
    }

    // Fits as many badge columns as the current width allows (1..7), then
    // places the badges row by row.
    private void LayoutBadges()
    {
        // When ActualWidth is not yet known, a width of 156 is assumed. With the default size of
        // 24 that gives (156+4)/(24+4) = 5.7, or 5 columns, and a width of 300 gives 10.8, clamped
        // to 7.
        var columns = Math.Clamp((int)(((ActualWidth > 0 ? ActualWidth : 156) + 4) / (BadgeSize + 4)), 1, 7);
        _grid.ColumnDefinitions.Clear();
        _grid.RowDefinitions.Clear();
        for (var c = 0; c < columns; c++)
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var count = _grid.Children.Count;
        // Rounds up by integer division, so 7 badges in 5 columns need (7+4)/5 = 2 rows.
        for (var r = 0; r < (count + columns - 1) / columns; r++)
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (var i = 0; i < count; i++)
        {
            // Badges fill rows left to right, so with 5 columns badge 6 lands in column 1 of row
            // 1.
            Grid.SetColumn((FrameworkElement)_grid.Children[i], i % columns);
            Grid.SetRow((FrameworkElement)_grid.Children[i], i / columns);
        }
    }
}
