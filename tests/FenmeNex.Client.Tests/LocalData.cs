using System.Runtime.CompilerServices;

namespace FenmeNex.Client.Tests;

/// <summary>
/// Keeps these tests off the user's FenmeNex files in local app data. On Linux that folder follows $XDG_DATA_HOME,
/// pointed at a temporary folder for the test run before any client class reads it; elsewhere it can't be moved,
/// so the files these tests write (settings, Discord reminder) are put back as they were when the run ends.
/// </summary>
internal static class LocalData
{
    /// <summary>
    /// These are the files the tests write; only these are saved and put back.
    /// </summary>
    private static readonly string[] Names = ["settings.json", "discord-reminder.txt", "discord-reminder-enabled.txt"];

#pragma warning disable CA2255 // a test assembly's own setup
    /// <summary>
    /// This runs when the assembly loads, before any test, so the variable is set before a client
    /// class reads the folder.
    /// </summary>
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void Isolate()
    {
        if (OperatingSystem.IsLinux())
        {
            var folder = Directory.CreateTempSubdirectory("fenmenex-client-tests-").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            // The temporary folder is removed when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, recursive: true);
            return;
        }
        // A null entry marks a file that didn't exist, so at exit it is deleted rather than
        // written.
        var saved = Names.Select(PathOf).ToDictionary(path => path, path => File.Exists(path) ? File.ReadAllBytes(path) : null);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            foreach (var (path, bytes) in saved)
            {
                if (bytes is not null) File.WriteAllBytes(path, bytes);
                else if (File.Exists(path)) File.Delete(path);
            }
        };
    }

    public static string PathOf(string name) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenmeNex", name);

    public static void Write(string name, string text)
    {
        // The FenmeNex folder may not exist yet, as on a first launch.
        Directory.CreateDirectory(Path.GetDirectoryName(PathOf(name))!);
        File.WriteAllText(PathOf(name), text);
    }

    /// <summary>As on a first launch: no settings, no Discord reminder state.</summary>
    public static void Reset()
    {
        foreach (var path in Names.Select(PathOf).Where(File.Exists)) File.Delete(path);
    }
}
