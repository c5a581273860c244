/*
 * Turns a timing feed item into a row that the race control view can bind to directly. It looks
 * the driver up by number and formats the lap, the local clock time, the clip duration, the icon
 * and the accent colour once, up front. From copies the raw fields and derives the rest, and
 * AccentColor unpacks the palette's 32-bit ARGB value.
 */
using FenmeNex.Client.Core.Timing;
using FenmeNex.Contracts.Timing;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace FenmeNex.Client.Modules.RaceControl;

public sealed class RaceControlItemViewModel
{
    public required string EventId { get; init; }
    /// <summary>
    /// Unix epoch milliseconds, turned into local HH:mm:ss for TimeText.
    /// </summary>
    public long TimestampMs { get; init; }
    public required RaceControlFeedType Type { get; init; }
    public required int DriverNumber { get; init; }
    public required string DriverCode { get; init; }
    public required string DriverName { get; init; }
    public required string HeadshotUri { get; init; }
    public required string Title { get; init; }
    public required string Message { get; init; }
    public required string StatusLabel { get; init; }
    public required string LapText { get; init; }
    public required string TimeText { get; init; }
    public required string RadioClipId { get; init; }
    public required int RadioDurationMs { get; init; }
    public required string DurationText { get; init; }
    public required string IconGlyph { get; init; }
    public required SolidColorBrush AccentBrush { get; init; }
    public bool HasDriver => DriverNumber > 0;
    /// <summary>
    /// A radio item only counts as playable when it also has a non-empty clip id.
    /// </summary>
    public bool HasRadio => Type == RaceControlFeedType.Radio && RadioClipId.Length > 0;

    public static RaceControlItemViewModel From(
        RaceControlFeedItem item,
        IReadOnlyDictionary<int, (string Code, string FullName)> drivers)
    {
        // On a miss, driver keeps its default, so both tuple strings are null and the fallbacks
        // below apply.
        drivers.TryGetValue(item.DriverNumber, out var driver);
        var code = driver.Code ?? "FIA";
        // Driver 0 gets no headshot. LapText shows "SESSION" when the lap is zero or less.
        // DurationText uses m:ss, so 75000 ms becomes "1:15".
        return new()
        {
            EventId = item.EventId, TimestampMs = item.TimestampMs, Type = item.Type,
            DriverNumber = item.DriverNumber, DriverCode = code, DriverName = driver.FullName ?? "Direction de course",
            HeadshotUri = item.DriverNumber > 0 ? $"ms-appx:///Assets/Drivers/{code}.png" : "",
            Title = item.Title, Message = item.Message, StatusLabel = item.StatusLabel,
            LapText = item.LapNumber > 0 ? $"TOUR {item.LapNumber}" : "SESSION",
            TimeText = DateTimeOffset.FromUnixTimeMilliseconds(item.TimestampMs).ToLocalTime().ToString("HH:mm:ss"),
            RadioClipId = item.RadioClipId, RadioDurationMs = item.RadioDurationMs,
            DurationText = item.RadioDurationMs > 0 ? TimeSpan.FromMilliseconds(item.RadioDurationMs).ToString(@"m\:ss") : "",
            IconGlyph = item.Type switch { RaceControlFeedType.Radio => "\uE720", RaceControlFeedType.Flag => "\uE73E", _ => "\uE7BA" },
            AccentBrush = new(AccentColor(item)),
        };
    }

    private static Color AccentColor(RaceControlFeedItem item)
    {
        var argb = RaceControlPalette.Color(item.Type, item.Severity, item.StatusLabel);
        // The shifts take the bytes from high to low: alpha from bits 24 to 31, then red, green
        // and blue. Each cast keeps only the low 8 bits.
        return ColorHelper.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}
