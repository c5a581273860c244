/*
 * Opens and closes the five module windows according to the Visible flags in settings, keeping at
 * most one window of each kind. Each Show method builds its window, wires the window's requests
 * into this class's events and persists Visible = true. Each Hide method closes its window and
 * persists Visible = false. Paddock mode is exclusive: when it is enabled and access is granted,
 * the four public modules are hidden. One DriverSelectionCoordinator and one TrackLayoutCache are
 * created here and handed to the windows that take them.
 */
using FenmeNex.Client.Modules.PaddockDiffusion;
using FenmeNex.Client.Modules.PitStops;
using FenmeNex.Client.Modules.RaceControl;
using FenmeNex.Client.Modules.Standings;
using FenmeNex.Client.Modules.TrackMap;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;
using Grpc.Core;

namespace FenmeNex.Client.Services;

public sealed class ModuleManager : IDisposable
{
    private readonly SessionService.SessionServiceClient _sessionClient;
    private readonly TimingService.TimingServiceClient _timingClient;
    private readonly AppSettingsStore _settingsStore;
    private readonly DriverSelectionCoordinator _driverSelection;
    private readonly TrackLayoutCache _trackLayoutCache;
    private readonly PaddockAccessCoordinator _paddockAccess;
    /// <summary>
    /// A field is null while its window is not open. Each window's Closed handler resets it, so the
    /// next Show builds a fresh window.
    /// </summary>
    private StandingsWindow? _standingsWindow;
    private TrackMapWindow? _trackMapWindow;
    private PitStopWindow? _pitStopWindow;
    private RaceControlWindow? _raceControlWindow;
    private PaddockDiffusionWindow? _paddockDiffusionWindow;

    public event EventHandler? ControlCenterRequested;
    public event EventHandler? ShopRequested;
    public event Action? Interacted;
    public bool IsPaddockPlaying => _paddockDiffusionWindow?.IsPlaybackAdvancing == true;
    public bool HasOpenModules => _standingsWindow != null || _trackMapWindow != null || _pitStopWindow != null ||
        _raceControlWindow != null || _paddockDiffusionWindow != null;
    /// <summary>
    /// Passing true as handledEventsToo makes taps that controls inside the window already handled
    /// still raise Interacted.
    /// </summary>
    private void AttachExperience(Window window) =>
        window.Content?.AddHandler(UIElement.TappedEvent, new TappedEventHandler((_, _) => Interacted?.Invoke()), true);
    public XamlRoot? PaddockNotificationRoot => _paddockDiffusionWindow?.Content?.XamlRoot;
    /// <summary>
    /// Prefers the paddock window, then standings, track map, pit stops and race control, in that
    /// order; it is null when no window is open.
    /// </summary>
    public XamlRoot? UpdateNotificationRoot => PaddockNotificationRoot
        ?? _standingsWindow?.Content?.XamlRoot ?? _trackMapWindow?.Content?.XamlRoot
        ?? _pitStopWindow?.Content?.XamlRoot ?? _raceControlWindow?.Content?.XamlRoot;
    /// <summary>
    /// Returns null instead of a task when no paddock window is open or its notification is not
    /// active, so callers must check for null before awaiting.
    /// </summary>
    public Task<bool>? ShowActivePaddockEasterEggAsync(string key) =>
        _paddockDiffusionWindow?.IsNotificationActive == true
            ? _paddockDiffusionWindow.ShowEasterEggAsync(key)
            : null;

    public ModuleManager(
        SessionService.SessionServiceClient sessionClient,
        TimingService.TimingServiceClient timingClient,
        AppSettingsStore settingsStore,
        PaddockAccessCoordinator paddockAccess)
    {
        _sessionClient = sessionClient;
        _timingClient = timingClient;
        _settingsStore = settingsStore;
        // This single instance is passed to the track map, pit stop, race control and paddock
        // windows. Standings gets only the settings store and an initial driver number.
        _driverSelection = new DriverSelectionCoordinator(settingsStore);
        _trackLayoutCache = new TrackLayoutCache(sessionClient);
        _paddockAccess = paddockAccess;
        // When the paddock session ends, the control center is requested first, then the paddock
        // window closes and its flag is saved as off.
        _paddockAccess.SessionEnded += (_, _) =>
        {
            ControlCenterRequested?.Invoke(this, EventArgs.Empty);
            HidePaddockDiffusion();
        };
    }

    public void ApplyEnabledModules()
    {
        var settings = _settingsStore.Load();
        // A missing key counts as disabled.
        var standingsEnabled = settings.Modules.GetValueOrDefault("Standings")?.Visible ?? false;
        var trackMapEnabled = settings.Modules.GetValueOrDefault("TrackMap")?.Visible ?? false;
        var pitStopsEnabled = settings.Modules.GetValueOrDefault("PitStops")?.Visible ?? false;
        var raceControlEnabled = settings.Modules.GetValueOrDefault("RaceControl")?.Visible ?? false;
        var paddockEnabled = settings.Modules.GetValueOrDefault("PaddockDiffusion")?.Visible == true;

        // The hide calls below also persist Visible = false for the four public modules, so they
        // stay off after paddock mode ends until the user enables them again.
        if (paddockEnabled && _paddockAccess.State.AccessGranted)
        {
            DisablePublicModulesForPaddock();
            ShowPaddockDiffusion();
            return;
        }

        // Reached also when paddock is enabled but access is not granted, which saves the paddock
        // flag as false.
        HidePaddockDiffusion();
        if (standingsEnabled) ShowStandings(); else HideStandings();
        if (trackMapEnabled) ShowTrackMap(); else HideTrackMap();
        if (pitStopsEnabled) ShowPitStops(); else HidePitStops();
        if (raceControlEnabled) ShowRaceControl(); else HideRaceControl();
    }

    public void DisablePublicModulesForPaddock()
    {
        HideStandings();
        HideTrackMap();
        HidePitStops();
        HideRaceControl();
    }

    /// <summary>
    /// Only writes the flag; no window opens or closes until ApplyEnabledModules runs.
    /// </summary>
    public void SetModuleEnabled(string key, bool enabled) => SetModuleVisible(key, enabled);

    public bool IsModuleEnabled(string key) => _settingsStore.Load().Modules.GetValueOrDefault(key)?.Visible ?? false;

    private void ShowStandings()
    {
        // Reopening an open module only raises its existing window.
        if (_standingsWindow is not null)
        {
            _standingsWindow.BringToFront();
            return;
        }

        // Standings gets its starting driver from the saved setting rather than from the shared
        // coordinator.
        var initialSelection = _settingsStore.Load().FollowedDriverNumber;
        _standingsWindow = new StandingsWindow(_sessionClient, _timingClient, _settingsStore);
        // The window's own hide request shows the control center and then closes the window and
        // saves it as hidden.
        _standingsWindow.ModuleVisibilityRequested += (_, _) =>
        {
            ControlCenterRequested?.Invoke(this, EventArgs.Empty);
            HideStandings();
        };
        _standingsWindow.ControlCenterRequested += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        _standingsWindow.Closed += (_, _) => _standingsWindow = null;
        _standingsWindow.BringToFront();
        AttachExperience(_standingsWindow);
        _standingsWindow.StartStreaming(initialSelection);
        SetModuleVisible("Standings", true);
    }

    private void HideStandings()
    {
        // With no window open, Close is skipped, but the flag is still saved as false.
        _standingsWindow?.Close();
        SetModuleVisible("Standings", false);
    }

    private void ShowTrackMap()
    {
        if (_trackMapWindow is not null)
        {
            _trackMapWindow.BringToFront();
            return;
        }

        _trackMapWindow = new TrackMapWindow(_sessionClient, _timingClient, _settingsStore, _driverSelection, _trackLayoutCache);
        _trackMapWindow.ModuleVisibilityRequested += (_, _) =>
        {
            ControlCenterRequested?.Invoke(this, EventArgs.Empty);
            HideTrackMap();
        };
        _trackMapWindow.ControlCenterRequested += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        _trackMapWindow.Closed += (_, _) => _trackMapWindow = null;
        _trackMapWindow.BringToFront();
        AttachExperience(_trackMapWindow);
        _trackMapWindow.StartStreaming();
        SetModuleVisible("TrackMap", true);
    }

    private void HideTrackMap()
    {
        _trackMapWindow?.Close();
        SetModuleVisible("TrackMap", false);
    }

    private void ShowPitStops()
    {
        if (_pitStopWindow is not null)
        {
            _pitStopWindow.BringToFront();
            return;
        }

        _pitStopWindow = new PitStopWindow(_sessionClient, _timingClient, _settingsStore, _driverSelection);
        _pitStopWindow.ModuleVisibilityRequested += (_, _) =>
        {
            ControlCenterRequested?.Invoke(this, EventArgs.Empty);
            HidePitStops();
        };
        _pitStopWindow.ControlCenterRequested += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        _pitStopWindow.Closed += (_, _) => _pitStopWindow = null;
        _pitStopWindow.BringToFront();
        AttachExperience(_pitStopWindow);
        _pitStopWindow.StartStreaming();
        SetModuleVisible("PitStops", true);
    }

    private void HidePitStops()
    {
        _pitStopWindow?.Close();
        SetModuleVisible("PitStops", false);
    }

    private void ShowRaceControl()
    {
        if (_raceControlWindow is not null)
        {
            _raceControlWindow.BringToFront();
            return;
        }

        _raceControlWindow = new RaceControlWindow(_sessionClient, _timingClient, _settingsStore, _driverSelection);
        _raceControlWindow.ModuleVisibilityRequested += (_, _) =>
        {
            ControlCenterRequested?.Invoke(this, EventArgs.Empty);
            HideRaceControl();
        };
        _raceControlWindow.ControlCenterRequested += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        _raceControlWindow.Closed += (_, _) => _raceControlWindow = null;
        _raceControlWindow.BringToFront();
        AttachExperience(_raceControlWindow);
        _raceControlWindow.StartStreaming();
        SetModuleVisible("RaceControl", true);
    }

    private void HideRaceControl()
    {
        _raceControlWindow?.Close();
        SetModuleVisible("RaceControl", false);
    }

    private void ShowPaddockDiffusion()
    {
        if (_paddockDiffusionWindow is not null)
        {
            _paddockDiffusionWindow.BringToFront();
            return;
        }
        // Access is checked only when a new window would be created; an open paddock window is
        // raised even without it.
        if (!_paddockAccess.State.AccessGranted)
        {
            return;
        }

        _paddockDiffusionWindow = new PaddockDiffusionWindow(
            _settingsStore, _paddockAccess, _sessionClient, _timingClient, _driverSelection);
        _paddockDiffusionWindow.ModuleVisibilityRequested += (_, _) =>
        {
            ControlCenterRequested?.Invoke(this, EventArgs.Empty);
            HidePaddockDiffusion();
        };
        _paddockDiffusionWindow.ControlCenterRequested += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        // Only the paddock window forwards shop requests.
        _paddockDiffusionWindow.ShopRequested += (_, _) => ShopRequested?.Invoke(this, EventArgs.Empty);
        _paddockDiffusionWindow.Closed += (_, _) => _paddockDiffusionWindow = null;
        _paddockDiffusionWindow.BringToFront();
        AttachExperience(_paddockDiffusionWindow);
        // Unlike the other modules, no StartStreaming call is made here.
        SetModuleVisible("PaddockDiffusion", true);
    }

    private void HidePaddockDiffusion()
    {
        _paddockDiffusionWindow?.Close();
        SetModuleVisible("PaddockDiffusion", false);
    }

    /// <summary>
    /// Each call reads and rewrites the settings file, so ApplyEnabledModules causes several
    /// writes. An unknown key gets a new ModuleState placed at the default 80, 80.
    /// </summary>
    private void SetModuleVisible(string key, bool visible)
    {
        var settings = _settingsStore.Load();
        if (!settings.Modules.TryGetValue(key, out var module))
        {
            module = new ModuleState();
            settings.Modules[key] = module;
        }

        module.Visible = visible;
        _settingsStore.Save(settings);
    }

    /// <summary>
    /// Closes the windows without touching the saved flags, so the next start reopens the same
    /// modules.
    /// </summary>
    public void Dispose()
    {
        _standingsWindow?.Close();
        _standingsWindow = null;
        _trackMapWindow?.Close();
        _trackMapWindow = null;
        _pitStopWindow?.Close();
        _pitStopWindow = null;
        _raceControlWindow?.Close();
        _raceControlWindow = null;
        _paddockDiffusionWindow?.Close();
        _paddockDiffusionWindow = null;
    }
}
