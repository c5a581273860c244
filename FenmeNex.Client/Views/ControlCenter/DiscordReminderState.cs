/*
 * Stores two small text files under the user's local application data folder: one holds the UTC
 * time a reminder was last shown, and the other holds an on/off preference. CanShowNow reads the
 * timestamp and MarkShownNow rewrites it, so a caller checks and then records after showing. Read
 * failures fall back to fixed answers, and write failures are silently ignored.
 */
using System.Globalization;

namespace FenmeNex.Client.Views.ControlCenter;

internal static class DiscordReminderState
{
    private static readonly TimeSpan ReminderInterval = TimeSpan.FromDays(2);

    private static readonly string StatePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "FenmeNex",
        "discord-reminder.txt");

    private static readonly string PreferencePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "FenmeNex",
        "discord-reminder-enabled.txt");

    public static bool CanShowNow()
    {
        try
        {
            if (!File.Exists(StatePath))
                return true;
            var isoValue = File.ReadAllText(StatePath).Trim();
            // The "O" round-trip format written by MarkShownNow always has a 'T' between date and
            // time, so text without one is treated as never shown.
            if (!isoValue.Contains('T', StringComparison.Ordinal))
                return true;
            // AssumeLocal only matters for text without an offset; stored values carry "+00:00"
            // because they come from UtcNow.
            if (!DateTimeOffset.TryParse(
                    isoValue,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeLocal,
                    out var lastShown))
                return true;
            // For example, a reminder last shown 49 hours ago gives true, and one shown 47 hours
            // ago gives false.
            return DateTimeOffset.UtcNow - lastShown.ToUniversalTime() >= ReminderInterval;
        }
        catch (IOException)
        {
            // A missing file means show, but a file that exists and cannot be read means don't
            // show, which avoids repeating the reminder on every check.
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    public static void MarkShownNow()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StatePath)!);
            File.WriteAllText(StatePath, DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    public static bool IsEnabled()
    {
        try
        {
            // Only the exact word "false", in any letter case and with surrounding whitespace
            // ignored, disables the reminder. A missing, empty or other file leaves it enabled.
            return !File.Exists(PreferencePath) ||
                !string.Equals(File.ReadAllText(PreferencePath).Trim(), "false", StringComparison.OrdinalIgnoreCase);
        }
        catch (IOException)
        {
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return true;
        }
    }

    public static void SetEnabled(bool enabled)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PreferencePath)!);
            File.WriteAllText(PreferencePath, enabled ? "true" : "false");
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
