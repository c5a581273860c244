/*
 * Converts bound values into display values: a bool into a row highlight brush, an "RRGGBB" string
 * into a brush, an int rank change into a gain or loss brush, and a bool into Visibility. Every
 * converter is one-way, and ConvertBack throws NotSupportedException. Three converters hand out
 * shared static brushes, but HexToBrushConverter creates a new brush on every call.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace FenmeNex.Client.Converters;

public sealed class FollowedRowBrushConverter : IValueConverter
{
    // Matte highlight + transparent singletons — cached so a list of hundreds
    // of rows doesn't allocate a new brush per cell per converter call.
    private static readonly SolidColorBrush Highlight = new(Color.FromArgb(0x26, 0xE1, 0x06, 0x00));
    private static readonly SolidColorBrush Transparent = new(Microsoft.UI.Colors.Transparent);

    public object Convert(object? value, Type targetType, object? parameter, string language) =>
        value is bool b && b ? Highlight : Transparent;
    public object ConvertBack(object? value, Type targetType, object? parameter, string language) => throw new NotSupportedException();
}

public sealed class HexToBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, string language)
    {
        // Accepts "RRGGBB" with an optional leading '#'; anything else falls back to gray.
        var s = value as string;
        if (string.IsNullOrWhiteSpace(s))
            return new SolidColorBrush(Microsoft.UI.Colors.Gray);
        // TrimStart drops every leading '#', so "##1A2B3C" is treated like "1A2B3C".
        s = s.TrimStart('#');
        if (s.Length != 6
            || !byte.TryParse(s.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out var r)
            || !byte.TryParse(s.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out var g)
            || !byte.TryParse(s.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out var b))
            return new SolidColorBrush(Microsoft.UI.Colors.Gray);
        // "#1A2B3C" becomes red 0x1A, green 0x2B and blue 0x3C, always at full opacity.
        return new SolidColorBrush(Color.FromArgb(255, r, g, b));
    }
    public object ConvertBack(object? value, Type targetType, object? parameter, string language) => throw new NotSupportedException();
}

// Gain/loss position colors — matte, not the system-bright palette.
public sealed class RankDeltaBrushConverter : IValueConverter
{
    private static readonly SolidColorBrush GainBrush = new(Microsoft.UI.ColorHelper.FromArgb(255, 0x4D, 0xDE, 0x8E));
    private static readonly SolidColorBrush LossBrush = new(Microsoft.UI.ColorHelper.FromArgb(255, 0xFF, 0x68, 0x70));
    private static readonly SolidColorBrush TransparentBrush = new(Microsoft.UI.Colors.Transparent);

    public object Convert(object? value, Type targetType, object? parameter, string language)
    {
        // A non-int value, including null or a boxed long, counts as zero and so yields the
        // transparent brush. A value of +3 gives the gain brush and -2 gives the loss brush.
        var d = value is int i ? i : 0;
        return d > 0 ? GainBrush : (d < 0 ? LossBrush : TransparentBrush);
    }
    public object ConvertBack(object? value, Type targetType, object? parameter, string language) => throw new NotSupportedException();
}

public sealed class BooleanToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, string language)
        => value is true ? Visibility.Visible : Visibility.Collapsed;
    public object ConvertBack(object? value, Type targetType, object? parameter, string language) => throw new NotSupportedException();
}
