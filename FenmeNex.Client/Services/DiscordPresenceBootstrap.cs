using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FenmeNex.Client.Core.Discord;

namespace FenmeNex.Client.Services;

internal static class DiscordPresenceBootstrap
{
    /// <summary>
    /// Returns a completed task when the file is missing, unreadable or invalid, or names no
    /// application id, so callers can await the result either way.
    /// </summary>
    public static Task Start(CancellationToken ct)
    {
        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "discord-presence.json");
            var options = JsonSerializer.Deserialize<DiscordPresenceOptions>(File.ReadAllText(path));
            // A missing application id disables presence quietly rather than counting as an error.
            if (options is null || string.IsNullOrEmpty(options.ApplicationId)) return Task.CompletedTask;
            var service = new DiscordPresenceService(options, null);
            // The presence loop runs off the UI thread.
            return Task.Run(() => service.RunAsync(ct), ct);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or ArgumentException)
        {
            // The optional activity status must not prevent the application from
            // starting when its local configuration file is absent or corrupt.
            App.WriteDiagnostic("DiscordPresenceConfiguration", ex);
            return Task.CompletedTask;
        }
    }
}
