/*
 * Holds the Discord application ID and large-image asset key, and Validate throws
 * ArgumentException unless the ID is a nonzero decimal number and the key is a short asset name.
 */
namespace FenmeNex.Client.Core.Discord;

public sealed class DiscordPresenceOptions
{
    public string ApplicationId { get; init; } = "";

    public string LargeImageKey { get; init; } = "melralix_logo";

    public bool IsConfigured => ulong.TryParse(ApplicationId, out var id) && id != 0;

    public void Validate()
    {
        // The digit scan is needed because ulong.TryParse alone also accepts surrounding
        // whitespace or a leading plus sign, such as " 123" or "+123".
        if (!IsConfigured || ApplicationId.Any(c => c < '0' || c > '9'))
        {
            throw new ArgumentException("Discord ApplicationId must be a positive numeric application ID.");
        }

        if (string.IsNullOrWhiteSpace(LargeImageKey) || LargeImageKey.Length > 128
            || LargeImageKey.Any(c => !char.IsAsciiLetterOrDigit(c) && c != '-' && c != '_'))
        {
            throw new ArgumentException("Discord image key must be an asset name, not a URL.");
        }
    }
}
