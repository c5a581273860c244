/*
 * Persists the app's settings as JSON in a per-user local application data folder. Load returns a
 * default AppSettings when the file is missing, unreadable, malformed or holds JSON null. Save
 * replaces the file in full, and both methods take one process-wide lock. Callers change settings
 * by loading a fresh copy, editing it and saving it back.
 */
using System.Text.Json;

namespace FenmeNex.Client.Services;

public sealed class AppSettings
{
    public int? FollowedDriverNumber { get; set; }
    /// <summary>
    /// Defaults give five module keys with starting positions; Visible is left false, so a first
    /// run opens no module.
    /// </summary>
    public Dictionary<string, ModuleState> Modules { get; set; } = new()
    {
        ["Standings"] = new ModuleState { X = 80, Y = 80 },
        ["TrackMap"] = new ModuleState { X = 480, Y = 80 },
        ["PitStops"] = new ModuleState { X = 480, Y = 520 },
        ["RaceControl"] = new ModuleState { X = 80, Y = 620 },
        ["PaddockDiffusion"] = new ModuleState { X = 760, Y = 120 }
    };
}

public sealed class AppSettingsStore
{
    /// <summary>
    /// Static, so every AppSettingsStore instance in the process shares the lock along with the
    /// same file path.
    /// </summary>
    private static readonly object FileLock = new();
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "FenmeNex",
        "settings.json");

    public AppSettings Load()
    {
        lock (FileLock)
        {
            if (!File.Exists(FilePath))
            {
                return new AppSettings();
            }

            try
            {
                var json = File.ReadAllText(FilePath);
                // Source-generated serialization avoids reflection-discovered
                // members becoming invalid in the AOT desktop publish path.
                return JsonSerializer.Deserialize(json, AppSettingsJsonContext.Default.AppSettings) ?? new AppSettings();
            }
            catch (Exception exception) when (
                exception is JsonException ||
                exception is IOException ||
                exception is UnauthorizedAccessException)
            {
                // Corrupt or locked files fall back to defaults rather than throwing, and the bad
                // file stays on disk until the next Save replaces it.
                return new AppSettings();
            }
        }
    }

    public void Save(AppSettings settings)
    {
        lock (FileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            // Writing to a sibling temp file first means the real file is only replaced by the
            // final move, never left half-written.
            var tempPath = FilePath + ".tmp";
            var json = JsonSerializer.Serialize(settings, AppSettingsJsonContext.Default.AppSettings);
            File.WriteAllText(tempPath, json);
            File.Move(tempPath, FilePath, overwrite: true);
        }
    }
}
