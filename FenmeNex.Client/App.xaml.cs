/*
 * Starts and runs the desktop client. On launch it allows only one instance, sets up an anonymous
 * gRPC channel for sign-in and server status and a second channel that takes its access tokens
 * from the session manager, and connects the coordinators to each other through events. It then
 * opens the control center when a stored session can be restored, or the login window otherwise.
 * ShowLoginWindow, ShowControlCenter, session expiry and LogoutAsync swap the windows and stop the
 * background coordinators. Two background loops run alongside: one prepares client updates and
 * offers them on the UI thread, and one listens to a server stream of release announcements,
 * dropping versions already seen, and passes new ones to the update coordinator after a random
 * delay.
 */
using FenmeNex.Client.Controls;
using FenmeNex.Client.Core.Updates;
using FenmeNex.Client.Services;
using FenmeNex.Client.Views;
using FenmeNex.Client.Views.ControlCenter;
using FenmeNex.Contracts.Administration;
using FenmeNex.Contracts.Auth;
using FenmeNex.Contracts.Championship;
using FenmeNex.Contracts.Experience;
using FenmeNex.Contracts.Paddock;
using FenmeNex.Contracts.Profile;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Support;
using FenmeNex.Contracts.System;
using FenmeNex.Contracts.Timing;
using FenmeNex.Contracts.Updates;
using Grpc.Core;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace FenmeNex.Client;

public partial class App : Application
{
    /// <summary>
    /// Assigned inside RunUpdatesAsync, so it is null until that task has started;
    /// AnnounceAfterJitterAsync guards with ?. for this reason.
    /// </summary>
    private ClientUpdateCoordinator? _updates;
    /// <summary>
    /// Version the user put off with the later button; the update loop offers that version again
    /// only if a different version is prepared.
    /// </summary>
    private string? _offeredUpdate;
    /// <summary>
    /// Keeps a second update dialog from opening on top of one already shown; it is cleared in
    /// OfferUpdateAsync's finally block.
    /// </summary>
    private bool _updatePromptOpen;
    private static readonly object ReleaseNoticeGate = new();
    private static Version? _latestReleaseNotice;
    /// <summary>
    /// Static event; RunUpdatesAsync subscribes to it, and AnnounceClientRelease raises it after
    /// its checks pass.
    /// </summary>
    private static event Action<string>? ReleaseAnnounced;

    internal static void AnnounceClientRelease(string version)
    {
        var release = ReleaseVersion.Parse(version);
        var installed = typeof(App).Assembly.GetName().Version!;
        // The installed version is rebuilt from Major.Minor.Build so that its fourth part does not
        // affect the comparison with the release version.
        if (release is null || release <= new Version(installed.Major, installed.Minor, installed.Build)) return;
        lock (ReleaseNoticeGate)
        {
            if (_latestReleaseNotice is not null && release <= _latestReleaseNotice) return;
            _latestReleaseNotice = release;
        }
        // The event is raised outside the lock, so subscribers do not run while the gate is held.
        ReleaseAnnounced?.Invoke(version);
    }

    /// <summary>
    /// Started once from OnLaunched and not awaited. The version it passes to the coordinator has
    /// three parts, the same form AnnounceClientRelease uses. A failure during setup ends the task.
    /// A failure inside the loop is logged, and the loop tries again after
    /// NotificationRetryInterval plus 0 to 1000 ms. Only the exception's type name reaches the log,
    /// wrapped in a new InvalidOperationException.
    /// </summary>
    private async Task RunUpdatesAsync(DispatcherQueue dispatcher)
    {
        try
        {
            ClientInstallationDiagnostics.RecordStartup();
            var backend = new VelopackUpdateBackend();
            var installed = typeof(App).Assembly.GetName().Version!;
            var version = $"{installed.Major}.{installed.Minor}.{installed.Build}";
            _updates = new ClientUpdateCoordinator(backend, TimeProvider.System, version);
            // Each announced release starts its own delayed forward to the coordinator; the
            // returned task is discarded.
            ReleaseAnnounced += version => AnnounceAfterJitterAsync(version);
            // The release stream is watched only when the update backend reports an installed
            // copy.
            if (backend.IsInstalled) _ = WatchClientReleasesAsync();
            while (true)
            {
                try
                {
                    ClientUpdate? prepared;
                    // Every preparation attempt gets a fresh five-minute limit; a timeout is
                    // caught by the inner catch, like any other failure.
                    using (var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(5)))
                        prepared = await _updates.PrepareAsync(timeout.Token);
                    if (prepared is not null && _offeredUpdate != prepared.Version)
                        dispatcher.TryEnqueue(() => _ = OfferUpdateAsync(prepared));
                }
                catch (Exception diagnostic) when (diagnostic is not OutOfMemoryException)
                {
                    WriteDiagnostic("Update check", new InvalidOperationException(diagnostic.GetType().Name));
                }
                await Task.Delay(ClientUpdateCoordinator.NotificationRetryInterval + TimeSpan.FromMilliseconds(Random.Shared.Next(0, 1001)));
            }
        }
        catch (Exception diagnostic) when (diagnostic is not OutOfMemoryException)
        {
            WriteDiagnostic("Update initialization", new InvalidOperationException(diagnostic.GetType().Name));
        }
    }

    /// <summary>
    /// Waits a random 0 to 20 seconds (both ends included) before passing the version to the
    /// coordinator. This spreads out the calls of clients that receive the same announcement.
    /// </summary>
    private async Task AnnounceAfterJitterAsync(string version)
    {
        await Task.Delay(TimeSpan.FromMilliseconds(Random.Shared.Next(0, 20_001)));
        _updates?.AnnounceRelease(version);
    }

    /// <summary>
    /// Polls every 15 seconds until a valid access token exists, then opens the release stream.
    /// Every message resets backoff and goes through AnnounceClientRelease. When the stream ends or
    /// fails, backoff is raised by one, up to a cap of 6. The wait is min(300, 5·2^backoff) seconds
    /// plus 0 to 14 seconds. Repeated failures therefore wait 10, 20, 40, 80, 160, then 300
    /// seconds, because 5·64 = 320 is capped at 300.
    /// </summary>
    private async Task WatchClientReleasesAsync()
    {
        var backoff = 0;
        while (true)
        {
            try
            {
                // The token is only checked for presence; the stream call takes its credentials
                // from the authenticated channel.
                var token = await _authSessionManager.GetValidAccessTokenAsync();
                // Waiting for sign-in uses continue, so it does not raise backoff.
                if (token is null) { await Task.Delay(TimeSpan.FromSeconds(15)); continue; }
                using var watch = _systemClient.WatchClientReleases(new());
                while (await watch.ResponseStream.MoveNext(CancellationToken.None))
                {
                    backoff = 0;
                    AnnounceClientRelease(watch.ResponseStream.Current.Version);
                }
            }
            catch (Exception diagnostic) when (diagnostic is not OutOfMemoryException)
            {
                WriteDiagnostic("Update announcements", new InvalidOperationException(diagnostic.GetType().Name));
            }
            backoff = Math.Min(backoff + 1, 6);
            await Task.Delay(TimeSpan.FromSeconds(Math.Min(300, 5 * Math.Pow(2, backoff))) + TimeSpan.FromSeconds(Random.Shared.Next(0, 15)));
        }
    }

    /// <summary>
    /// Uses whichever window is open, preferring the control center, and returns silently if
    /// neither has a XamlRoot yet. The pinning steps are shown only when the confirmation dialog
    /// returns true.
    /// </summary>
    private async Task ShowInstallWelcomeAsync()
    {
        // The cast gives both operands of ?? the same Window type.
        var window = _controlCenterWindow ?? (Microsoft.UI.Xaml.Window?)_loginWindow;
        var content = window?.Content as FrameworkElement;
        var root = content?.XamlRoot;
        if (root is null) return;
        await MelralixDialog.ShowMessageAsync(root,
            "Installation et sécurité Windows",
            "Cette distribution peut être non signée : Windows ne peut alors pas vérifier l'identité de l'éditeur. Utilise uniquement le téléchargement officiel depuis downloads.example. Si Smart App Control ou ton antivirus bloque une version, ne désactive pas ces protections : consulte l'assistance. L'installation ne garantit pas l'absence de risque.");
        if (!await MelralixDialog.ShowConfirmationAsync(root, "Melralix est installé", "Tes raccourcis sont sur le bureau et dans le menu Démarrer. Tu peux aussi épingler Melralix à la barre des tâches.", "COMMENT ÉPINGLER", null, null, "C'EST PARTI")) return;
        await MelralixDialog.ShowMessageAsync(root, "Épingler Melralix", "Pendant que Melralix est ouvert, fais un clic droit sur son icône dans la barre des tâches, puis choisis Épingler à la barre des tâches. Windows te laisse confirmer ce choix.");
    }

    /// <summary>
    /// When no window is open, it falls back to the module manager's UpdateNotificationRoot.
    /// Choosing later records the version; accepting calls ApplyAndRestart. If that throws, the
    /// error is logged and the user is told to restart.
    /// </summary>
    private async Task OfferUpdateAsync(ClientUpdate update)
    {
        var window = (_controlCenterWindow as Microsoft.UI.Xaml.Window) ?? _loginWindow;
        var dialogRoot = (window?.Content as FrameworkElement)?.XamlRoot
            ?? _moduleManager?.UpdateNotificationRoot;
        // Returning here does not record _offeredUpdate, so a later loop pass can offer the same
        // version again.
        if (dialogRoot is null || _updatePromptOpen) return;
        _updatePromptOpen = true;
        try
        {
            if (!await MelralixDialog.ShowConfirmationAsync(dialogRoot,
                "Mise à jour disponible",
                "La version " + update.Version + " est prête. Mettre à jour ferme tous les modules puis redémarre Melralix. Si tu choisis Plus tard, elle sera installée au prochain lancement.",
                "METTRE À JOUR",
                null, null, "PLUS TARD"))
            {
                _offeredUpdate = update.Version;
                return;
            }
            // _updates is set before the update loop queues any offer, which is why ! is used
            // here.
            _updates!.ApplyAndRestart();
        }
        catch (Exception diagnostic) when (diagnostic is not OutOfMemoryException)
        {
            WriteDiagnostic("Update apply", new InvalidOperationException(diagnostic.GetType().Name));
            await MelralixDialog.ShowMessageAsync(dialogRoot,
                "Mise à jour non installée",
                "Ferme puis relance Melralix pour réessayer. Tes données et ta session sont conservées.");
        }
        finally { _updatePromptOpen = false; }
    }
    private static string ServerAddress => ClientConnectionSettings.ServerAddress;

    /// <summary>
    /// The authenticated channel; every service client except auth and the startup status probe
    /// runs on it.
    /// </summary>
    private GrpcChannelProvider? _channelProvider;
    /// <summary>
    /// Static so the named mutex, and its ownership, stays referenced for the whole process.
    /// </summary>
    private static Mutex? _instanceMutex;
    private AuthSessionManager? _authSessionManager;
    private ModuleManager? _moduleManager;
    private ExperienceCoordinator? _experience;
    private ExperienceService.ExperienceServiceClient? _experienceClient;
    private ProfileService.ProfileServiceClient? _profileClient;
    private ChampionshipService.ChampionshipServiceClient? _championshipClient;
    private SupportService.SupportServiceClient? _supportClient;
    private AdministrationService.AdministrationServiceClient? _administrationClient;
    private PaddockAccessCoordinator? _paddockAccess;
    private IdentitySyncCoordinator? _identitySync;
    private SystemService.SystemServiceClient? _systemClient;
    private AppSettingsStore? _settingsStore;
    private LoginWindow? _loginWindow;
    private ServerStatusProbe? _serverStatusProbe;
    private ControlCenterWindow? _controlCenterWindow;
    /// <summary>
    /// Sends XAML, AppDomain and unobserved-task exceptions to the crash log. The handlers do not
    /// mark any of them as handled.
    /// </summary>
    public App()
    {
        InitializeComponent();
        UnhandledException += (_, eventArgs) => WriteCrashLog("XAML", eventArgs.Exception);
        AppDomain.CurrentDomain.UnhandledException += (_, eventArgs) => WriteCrashLog("AppDomain", eventArgs.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (_, eventArgs) => WriteCrashLog("TaskScheduler", eventArgs.Exception);
    }

    internal static void WriteDiagnostic(string source, Exception exception) => WriteCrashLog(source, exception);

    /// <summary>
    /// Appends one line per event to client-crash.log under the local application data folder. Each
    /// line holds a round-trip timestamp, the source tag in brackets and the exception text, which
    /// is empty when the exception is null. Any I/O failure is swallowed, so logging from inside a
    /// crash handler cannot throw again.
    /// </summary>
    private static void WriteCrashLog(string source, Exception? exception)
    {
        try
        {
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenmeNex");
            Directory.CreateDirectory(root);
            File.AppendAllText(Path.Combine(root, "client-crash.log"), $"{DateTimeOffset.Now:O} [{source}] {exception}\n");
        }
        catch { }
    }

    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        {
            // The Local\ prefix scopes the mutex to the current Windows session. A second launch
            // in the same session exits with code 0 straight away.
            _instanceMutex = new Mutex(true, @"Local\FenmeNex.Desktop.Session", out var firstInstance);
            if (!firstInstance) { Environment.Exit(0); return; }
        }
        // The pin is stored in a static before any channel is built at the next steps.
        if (!string.IsNullOrWhiteSpace(ClientConnectionSettings.PublicKeyPin))
            GrpcChannelProvider.PinnedPublicKeySha256 = ClientConnectionSettings.PublicKeyPin;
        var tokenStorage = new SecureTokenStorage();
        _settingsStore = new AppSettingsStore();
        // This channel's token factory always yields null. Auth calls and the status probe use it.
        var authChannel = new GrpcChannelProvider(ServerAddress, () => Task.FromResult<string?>(null));
        var authClient = new AuthService.AuthServiceClient(authChannel.Calls);
        _serverStatusProbe = new ServerStatusProbe(new SystemService.SystemServiceClient(authChannel.Calls));
        _authSessionManager = new AuthSessionManager(authClient, tokenStorage);
        var dispatcherQueue = DispatcherQueue.GetForCurrentThread();
        // The cleanup is queued through the dispatcher because it closes and opens windows. The
        // login window is shown before the control center closes.
        _authSessionManager.SessionExpired += () => dispatcherQueue.TryEnqueue(() =>
        {
            _identitySync?.Stop();
            _experience?.Stop();
            _paddockAccess?.Dispose();
            ShowLoginWindow();
            _moduleManager?.Dispose();
            _controlCenterWindow?.Close();
            _controlCenterWindow = null;
        });
        // Each call on this channel asks the session manager for a valid access token.
        _channelProvider = new GrpcChannelProvider(ServerAddress, () => _authSessionManager.GetValidAccessTokenAsync());
        var sessionClient = new SessionService.SessionServiceClient(_channelProvider.Calls);
        var timingClient = new TimingService.TimingServiceClient(_channelProvider.Calls);
        _profileClient = new ProfileService.ProfileServiceClient(_channelProvider.Calls);
        _championshipClient = new ChampionshipService.ChampionshipServiceClient(_channelProvider.Calls);
        _supportClient = new SupportService.SupportServiceClient(_channelProvider.Calls);
        _administrationClient = new AdministrationService.AdministrationServiceClient(_channelProvider.Calls);
        var paddockClient = new PaddockService.PaddockServiceClient(_channelProvider.Calls);
        _paddockAccess = new PaddockAccessCoordinator(paddockClient);
        _identitySync = new IdentitySyncCoordinator(_profileClient, _paddockAccess);
        _systemClient = new SystemService.SystemServiceClient(_channelProvider.Calls);
        _moduleManager = new ModuleManager(sessionClient, timingClient, _settingsStore, _paddockAccess);
        _experienceClient = new ExperienceService.ExperienceServiceClient(_channelProvider.Calls);
        // Passed as delegates so the coordinator reads the module state live each time, not a
        // snapshot.
        _experience = new ExperienceCoordinator(_experienceClient, dispatcherQueue, () => _moduleManager.HasOpenModules, () => _moduleManager.IsPaddockPlaying);
        _moduleManager.Interacted += () => _experience.ReportInteraction();
        // Balance changes are queued onto the UI thread, and the refresh task is discarded.
        _paddockAccess.ExperienceBalanceChanged += (_, _) => dispatcherQueue.TryEnqueue(() => _ = _experience.RefreshAsync(false));
        _experience.Changed += progress =>
        {
            _paddockAccess.SetAccountExperience(progress.TotalXp, progress.IsVip);
            if (progress.PendingPredictionXp > 0) _paddockAccess.TrackPendingPrediction();
        };
        _moduleManager.ControlCenterRequested += (_, _) => ShowModulesControlCenter();
        _moduleManager.ShopRequested += (_, _) => dispatcherQueue.TryEnqueue(() => { ShowControlCenter(); _controlCenterWindow?.ShowShopPage(); });
        // Started only after _authSessionManager and _systemClient are set, because the release
        // watcher uses both.
        _ = RunUpdatesAsync(dispatcherQueue);
        var restored = await _authSessionManager.TryRestoreSessionAsync();
        if (restored) ShowControlCenter();
        else ShowLoginWindow();
        // Runs after the first window exists, because the welcome dialogs need that window's
        // XamlRoot.
        if (Program.FirstInstalledLaunch) _ = ShowInstallWelcomeAsync();
    }

    /// <summary>
    /// An existing login window is brought forward instead of opening a second one. After sign-in,
    /// the control center opens first, then the field is cleared and the login window closes.
    /// </summary>
    private void ShowLoginWindow()
    {
        if (_loginWindow is not null) { _loginWindow.Activate(); return; }
        _loginWindow = new LoginWindow(_authSessionManager!, _serverStatusProbe!);
        _loginWindow.Authenticated += (_, _) =>
        {
            ShowControlCenter();
            var window = _loginWindow; _loginWindow = null; window?.Close();
        };
        _loginWindow.Activate();
    }

    /// <summary>
    /// Start runs for both coordinators on every call, including when an existing window is only
    /// activated. The Closed handler clears the field. LaunchRequested clears it before closing, so
    /// a later call builds a new window.
    /// </summary>
    private void ShowControlCenter()
    {
        _identitySync!.Start();
        _experience!.Start();
        if (_controlCenterWindow is not null) { _controlCenterWindow.Activate(); return; }
        _controlCenterWindow = new ControlCenterWindow(_authSessionManager!, _moduleManager!, _profileClient!, _championshipClient!, _supportClient!, _administrationClient!, _paddockAccess!, _systemClient!, _experience!, _experienceClient!);
        _controlCenterWindow.LaunchRequested += (_, _) =>
        {
            var window = _controlCenterWindow;
            _controlCenterWindow = null;
            window?.Close();
        };
        _controlCenterWindow.LogoutRequested += async (_, _) => await LogoutAsync();
        _controlCenterWindow.Closed += (_, _) => _controlCenterWindow = null;
        _controlCenterWindow.Activate();
    }

    private void ShowModulesControlCenter()
    {
        ShowControlCenter();
        _controlCenterWindow?.ShowModulesPage();
    }

    /// <summary>
    /// Stops the experience coordinator and disposes modules and paddock access before awaiting the
    /// server logout. The login window then opens before the control center closes.
    /// </summary>
    private async Task LogoutAsync()
    {
        // Désynchroniser l'identité locale du nouveau compte est un invariant de sécurité : on le
        // fait avant tout, sans rester derrière des appels réseau lents (session déjà expirée).
        _identitySync?.Stop();
        _experience?.Stop();
        _moduleManager?.Dispose();
        _paddockAccess?.Dispose();
        await _authSessionManager!.LogoutAsync();
        ShowLoginWindow();
        var control = _controlCenterWindow; _controlCenterWindow = null; control?.Close();
    }
}
