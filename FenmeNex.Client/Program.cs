using FenmeNex.Client.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Velopack;

namespace FenmeNex.Client;

/// <summary>
/// Entry point (the XAML compiler's generated Main is disabled by DISABLE_XAML_GENERATED_MAIN).
/// </summary>
internal static class Program
{
    /// <summary>
    /// True on the first launch after the installer ran: App then shows the install welcome.
    /// </summary>
    internal static bool FirstInstalledLaunch { get; private set; }

    [STAThread]
    private static void Main()
    {
        // Velopack handles its install/update/uninstall hooks here and exits for them.
        VelopackApp.Build()
            .OnFirstRun(_ => FirstInstalledLaunch = true)
            .Run();
        // COM wrappers are set up before Application.Start creates any WinRT object.
        WinRT.ComWrappersSupport.InitializeComWrappers();
        using var presenceLifetime = new CancellationTokenSource();
        // Presence starts before the UI and is only cancelled after Application.Start returns,
        // when the last window has closed.
        var presence = DiscordPresenceBootstrap.Start(presenceLifetime.Token);
        Application.Start(_ =>
        {
            // Installed before App is built, so awaits in UI code resume on this dispatcher
            // thread.
            SynchronizationContext.SetSynchronizationContext(
                new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
            new App();
        });
        // The application has exited: end the Discord activity with it.
        presenceLifetime.Cancel();
        // Exit waits at most two seconds. A fault or cancellation of the presence task surfaces as
        // AggregateException and is ignored.
        try { presence.Wait(TimeSpan.FromSeconds(2)); }
        catch (AggregateException) { }
    }
}
