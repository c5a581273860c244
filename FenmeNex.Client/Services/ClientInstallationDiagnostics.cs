/*
 * Appends one timestamped startup line to client-crash.log in the FenmeNex folder under local app
 * data, creating the folder if needed. The line holds the assembly version, the process
 * architecture, the OS description, the install folder and a first-launch-after-install marker.
 */
using System.Runtime.InteropServices;

namespace FenmeNex.Client.Services;

/// <summary>
/// Startup line in the diagnostic log (%LOCALAPPDATA%\FenmeNex\client-crash.log, where App writes its diagnostics).
/// </summary>
internal static class ClientInstallationDiagnostics
{
    public static void RecordStartup()
    {
        // Every failure is swallowed, so a failure to log never interrupts startup.
        try
        {
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenmeNex");
            Directory.CreateDirectory(root);
            var version = typeof(App).Assembly.GetName().Version;
            File.AppendAllText(Path.Combine(root, "client-crash.log"),
                $"{DateTimeOffset.Now:O} [Startup] version {version} {RuntimeInformation.ProcessArchitecture}, {RuntimeInformation.OSDescription}, folder {AppContext.BaseDirectory}{(Program.FirstInstalledLaunch ? ", first launch after install" : "")}\n");
        }
        catch
        {
        }
    }
}
