/*
 * Shows a floating, always-on-top standings window that reads session data and two gRPC server
 * streams (timing and race control) and passes their results to the view model and the race-status
 * header. All stream results are marshalled onto the window's DispatcherQueue before they touch
 * the view model or any control. The window's size and position are restored from the settings
 * store at startup and saved again 450 ms after the last move or resize. When rank order changes,
 * the row positions captured in OnRankChanging are compared after layout in OnRankChanged, and
 * each moved row slides from its old place to its new one.
 */
using System.Runtime.InteropServices;
using FenmeNex.Client.Native;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;
using Grpc.Core;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics;
using WinRT;

namespace FenmeNex.Client.Modules.Standings;

public sealed partial class StandingsWindow : Window
{
    public StandingsViewModel ViewModel { get; } = new();
    private readonly SessionService.SessionServiceClient _sessionClient;
    private readonly TimingService.TimingServiceClient _timingClient;
    private readonly AppSettingsStore _settingsStore;
    /// <summary>
    /// Replaced on each StartStreamingAsync call; cancelling it ends that run's two streams and its
    /// session refresh loop.
    /// </summary>
    private CancellationTokenSource? _streamCts;
    private AppWindow? _appWindow;
    /// <summary>
    /// One-shot debounce: every move or resize restarts it, so PersistState runs once, 450 ms after
    /// the last change.
    /// </summary>
    private readonly DispatcherQueueTimer _persistTimer;
    private readonly GlassBackdrop _glassBackdrop = new();
    /// <summary>
    /// Filled by OnRankChanging with each row's Y offset before reordering, then read and cleared
    /// by the deferred animation in OnRankChanged.
    /// </summary>
    private readonly Dictionary<DriverRowViewModel, double> _rowPositionsBeforeMove = new();

    /// <summary>
    /// Preset sizes per ModuleSize; ApplySize may shrink the height to fit the work area.
    /// </summary>
    private static readonly (double Compact, double Medium, double Large) WidthBySize = (310, 350, 400);
    private static readonly (double Compact, double Medium, double Large) HeightBySize = (430, 730, 850);

    public event EventHandler<bool>? ModuleVisibilityRequested;
    public event EventHandler? ControlCenterRequested;

    public StandingsWindow(
        SessionService.SessionServiceClient sessionClient,
        TimingService.TimingServiceClient timingClient,
        AppSettingsStore settingsStore)
    {
        InitializeComponent();
        WindowBrand.Apply(this);
        _sessionClient = sessionClient;
        _timingClient = timingClient;
        _settingsStore = settingsStore;
        // Created from the window's own DispatcherQueue, so Tick and PersistState run on the UI
        // thread.
        _persistTimer = DispatcherQueue.CreateTimer();
        _persistTimer.Interval = TimeSpan.FromMilliseconds(450);
        _persistTimer.IsRepeating = false;
        _persistTimer.Tick += (_, _) => PersistState();
        SystemBackdrop = _glassBackdrop;
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarDragRegion);
        ConfigureNativeWindow();
        ViewModel.RankChanging += OnRankChanging;
        ViewModel.RankChanged += OnRankChanged;
        RootGrid.RightTapped += OnRightTapped;
        // Stopping the timer keeps a pending save from firing after close, and cancelling ends any
        // open streams.
        Closed += (_, _) =>
        {
            _persistTimer.Stop();
            _streamCts?.Cancel();
        };
    }

    private void ConfigureNativeWindow()
    {
        var hwnd = Win32Window.GetHwnd(this);
        var windowId = Win32Interop.GetWindowIdFromWindow(hwnd);
        _appWindow = AppWindow.GetFromWindowId(windowId);
        _appWindow.TitleBar.ButtonBackgroundColor = Colors.Transparent;
        _appWindow.TitleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
        _appWindow.TitleBar.ButtonForegroundColor = Colors.White;
        _appWindow.TitleBar.ButtonInactiveForegroundColor = ColorHelper.FromArgb(150, 255, 255, 255);
        // Presenter flags are set only when the window uses an OverlappedPresenter.
        if (_appWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsAlwaysOnTop = true;
            presenter.IsResizable = true;
            presenter.IsMaximizable = false;
            presenter.IsMinimizable = true;
        }
        Win32Window.EnableDwmCornerRounding(hwnd);

        // With no saved "Standings" entry, a fresh ModuleState supplies the defaults.
        var state = _settingsStore.Load().Modules.GetValueOrDefault("Standings", new ModuleState());
        ViewModel.Size = state.Size;
        // A saved size is used only if it is at least 270 by 300; for example, a saved 200x500
        // falls back to the preset for state.Size.
        if (state.Width >= 270 && state.Height >= 300)
            _appWindow.Resize(new SizeInt32((int)state.Width, (int)state.Height));
        else
            ApplySize(state.Size);
        // Positioned after resizing because GetVisiblePosition clamps using the window's current
        // size.
        _appWindow.Move(GetVisiblePosition(state));
        ViewModel.UpdateLayout(_appWindow.Size.Width, _appWindow.Size.Height);
        // Size changes relayout the view model immediately, while size or position changes only
        // restart the save debounce.
        _appWindow.Changed += (_, args) =>
        {
            if (args.DidSizeChange)
                ViewModel.UpdateLayout(_appWindow.Size.Width, _appWindow.Size.Height);
            if (args.DidPositionChange || args.DidSizeChange)
            {
                _persistTimer.Stop();
                _persistTimer.Start();
            }
        };
    }

    /// <summary>
    /// Places the window inside the work area of the display nearest the saved window centre; (80,
    /// 80) is used before the AppWindow exists.
    /// </summary>
    private PointInt32 GetVisiblePosition(ModuleState state)
    {
        if (_appWindow is null)
            return new PointInt32(80, 80);

        var width = _appWindow.Size.Width;
        var height = _appWindow.Size.Height;
        var x = ToSafeCoordinate(state.X);
        var y = ToSafeCoordinate(state.Y);
        // The probe point is the saved centre, with Math.Max keeping each offset at least 1 for
        // tiny sizes.
        var workArea = DisplayArea.GetFromPoint(
            new PointInt32(x + Math.Max(1, width / 2), y + Math.Max(1, height / 2)),
            DisplayAreaFallback.Nearest).WorkArea;
        // Coordinates at or below -10000 are treated as off-screen, and the window is placed 24 px
        // inside the work area's top-left corner.
        if (state.X <= -10000 || state.Y <= -10000)
            return new PointInt32(workArea.X + 24, workArea.Y + 24);

        // Math.Max keeps the upper bound no lower than the work-area origin, so Clamp always has
        // min <= max; for example, with work area X=0, width 1920 and window 350, maxX is 1570 and
        // a saved x of 1800 becomes 1570.
        var maxX = Math.Max(workArea.X, workArea.X + workArea.Width - width);
        var maxY = Math.Max(workArea.Y, workArea.Y + workArea.Height - height);
        return new PointInt32(Math.Clamp(x, workArea.X, maxX), Math.Clamp(y, workArea.Y, maxY));
    }

    /// <summary>
    /// NaN and infinities map to 80, and other values are clamped into int range so the cast cannot
    /// overflow.
    /// </summary>
    private static int ToSafeCoordinate(double value)
    {
        if (!double.IsFinite(value))
            return 80;
        return (int)Math.Clamp(value, -2147483647d, 2147483646d);
    }

    /// <summary>
    /// Records the size on the view model even when no AppWindow exists yet; any unlisted size
    /// value maps to Medium.
    /// </summary>
    private void ApplySize(ModuleSize size)
    {
        ViewModel.Size = size;
        var (width, height) = size switch
        {
            ModuleSize.Compact => (WidthBySize.Compact, HeightBySize.Compact),
            ModuleSize.Large => (WidthBySize.Large, HeightBySize.Large),
            _ => (WidthBySize.Medium, HeightBySize.Medium)
        };
        if (_appWindow is null)
            return;

        var displayArea = DisplayArea.GetFromWindowId(_appWindow.Id, DisplayAreaFallback.Primary);
        // Caps the height at the work-area height minus 24, but never below 320; for example, a
        // 700 px work area with Large gives min(850, max(320, 676)) = 676.
        height = Math.Min(height, Math.Max(320, displayArea.WorkArea.Height - 24));
        _appWindow.Resize(new SizeInt32((int)width, (int)height));
    }

    /// <summary>
    /// Replaces the whole "Standings" entry with the live geometry, always marking it visible.
    /// </summary>
    private void PersistState()
    {
        if (_appWindow is null)
            return;
        // Off-screen positions at or below -10000 are never stored, matching the check in
        // GetVisiblePosition.
        if (_appWindow.Position.X <= -10000 || _appWindow.Position.Y <= -10000)
            return;

        // Loads the current settings first so only the Standings entry is replaced before saving.
        var settings = _settingsStore.Load();
        settings.Modules["Standings"] = new ModuleState
        {
            Visible = true,
            X = _appWindow.Position.X,
            Y = _appWindow.Position.Y,
            Size = ViewModel.Size,
            Width = _appWindow.Size.Width,
            Height = _appWindow.Size.Height
        };
        _settingsStore.Save(settings);
    }

    public void BringToFront()
    {
        // A minimized window is restored before Activate so it actually becomes visible.
        if (_appWindow?.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } p) p.Restore();
        Activate();
    }

    /// <summary>
    /// Must run on the UI thread; callers enqueue it. Without an active session, the list is hidden
    /// and the rows are cleared.
    /// </summary>
    private void ApplyRaceState(RaceStateVisual state)
    {
        RaceStatusDot.Fill = new SolidColorBrush(state.Color);
        RaceStatusText.Text = state.Label;
        // Text uses the state colour at alpha 220, slightly softer than the opaque dot.
        RaceStatusText.Foreground = new SolidColorBrush(ColorHelper.FromArgb(220, state.Color.R, state.Color.G, state.Color.B));
        DriverList.Visibility = state.HasActiveSession ? Visibility.Visible : Visibility.Collapsed;
        NoSessionPanel.Visibility = state.HasActiveSession ? Visibility.Collapsed : Visibility.Visible;
        if (!state.HasActiveSession)
            ViewModel.ClearRows();
    }

    /// <summary>
    /// Raised before the view model reorders rows. Only rows with a realized container are
    /// recorded, so virtualized rows get no slide animation.
    /// </summary>
    private void OnRankChanging(object? sender, EventArgs e)
    {
        _rowPositionsBeforeMove.Clear();
        foreach (var row in ViewModel.Rows)
        {
            if (DriverList.ContainerFromItem(row) is ListViewItem container)
                _rowPositionsBeforeMove[row] = container.TransformToVisual(DriverList).TransformPoint(new Point()).Y;
        }
    }

    /// <summary>
    /// Deferred at Low priority so the ListView has laid out the new order before the new positions
    /// are measured.
    /// </summary>
    private void OnRankChanged(object? sender, IReadOnlyList<DriverRowViewModel> changedRows)
    {
        var changed = changedRows.ToHashSet();
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            DriverList.UpdateLayout();
            foreach (var row in ViewModel.Rows)
            {
                if (!_rowPositionsBeforeMove.TryGetValue(row, out var oldY)) continue;
                if (DriverList.ContainerFromItem(row) is not ListViewItem container) continue;
                var newY = container.TransformToVisual(DriverList).TransformPoint(new Point()).Y;
                // A row moving from Y=120 to Y=60 gets delta 60, starts translated back to its old
                // spot, and eases to 0.
                var delta = (float)(oldY - newY);
                // Moves under half a pixel are skipped.
                if (Math.Abs(delta) < .5f) continue;
                // Translation must be enabled on the element before its "Translation" composition
                // property can be animated.
                ElementCompositionPreview.SetIsTranslationEnabled(container, true);
                var visual = ElementCompositionPreview.GetElementVisual(container);
                var compositor = visual.Compositor;
                var smooth = compositor.CreateCubicBezierEasingFunction(new Vector2(.16f, .82f), new Vector2(.2f, 1f));
                var translation = compositor.CreateVector3KeyFrameAnimation();
                translation.InsertKeyFrame(0, new Vector3(0, delta, 0));
                translation.InsertKeyFrame(1, Vector3.Zero, smooth);
                translation.Duration = TimeSpan.FromMilliseconds(620);
                visual.StartAnimation("Translation", translation);
                // Rows listed in changedRows also pulse to 1.018 scale around their centre, held
                // from 20% to 62% of the same 620 ms.
                if (changed.Contains(row))
                {
                    visual.CenterPoint = new Vector3((float)(container.ActualWidth / 2), (float)(container.ActualHeight / 2), 0);
                    var focus = compositor.CreateVector3KeyFrameAnimation();
                    focus.InsertKeyFrame(0, Vector3.One);
                    focus.InsertKeyFrame(.2f, new Vector3(1.018f, 1.018f, 1), smooth);
                    focus.InsertKeyFrame(.62f, new Vector3(1.018f, 1.018f, 1));
                    focus.InsertKeyFrame(1, Vector3.One, smooth);
                    focus.Duration = TimeSpan.FromMilliseconds(620);
                    visual.StartAnimation("Scale", focus);
                }
            }
            // Cleared so stale positions are not reused by a later rank change.
            _rowPositionsBeforeMove.Clear();
        });
    }

    private void OnControlCenterClicked(object sender, RoutedEventArgs e)
        => ControlCenterRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Rebuilt on every right-tap so the check marks reflect the current size and glass darkness.
    /// </summary>
    private void OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        var menu = new MenuFlyout();
        AddSizeMenuItems(menu);
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(CreateGlassMenu());
        menu.Items.Add(new MenuFlyoutSeparator());
        var openCockpit = new MenuFlyoutItem { Text = "Ouvrir le cockpit" };
        openCockpit.Click += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        menu.Items.Add(openCockpit);
        var hideMenuItem = new MenuFlyoutItem { Text = "Masquer ce module" };
        hideMenuItem.Click += (_, _) => ModuleVisibilityRequested?.Invoke(this, false);
        menu.Items.Add(hideMenuItem);
        menu.ShowAt(RootGrid);
    }

    private void AddSizeMenuItems(MenuFlyout menu)
    {
        foreach (var (label, size) in new[]
                 {
                     ("Compact", ModuleSize.Compact),
                     ("Medium", ModuleSize.Medium),
                     ("Large", ModuleSize.Large)
                 })
        {
            // Choosing a size resizes the window and saves the new state immediately instead of
            // waiting for the debounce.
            var item = new ToggleMenuFlyoutItem { Text = label, IsChecked = ViewModel.Size == size };
            item.Click += (_, _) =>
            {
                ApplySize(size);
                PersistState();
            };
            menu.Items.Add(item);
        }
    }

    private MenuFlyoutSubItem CreateGlassMenu()
    {
        var submenu = new MenuFlyoutSubItem { Text = "Transparence du verre" };
        foreach (var (label, darkness) in new[]
                 {
                     ("Très transparent", .03),
                     ("Équilibré", .08),
                     ("Plus sombre", .18)
                 })
        {
            // Compared with a 0.01 tolerance because the darkness values are doubles.
            var item = new ToggleMenuFlyoutItem
            {
                Text = label,
                IsChecked = Math.Abs(_glassBackdrop.Darkness - darkness) < 0.01
            };
            item.Click += (_, _) => _glassBackdrop.SetDarkness(darkness);
            submenu.Items.Add(item);
        }
        return submenu;
    }

    public void StartStreaming(int? followedDriverNumber)
    {
        // Fire-and-forget: the UI call returns at once while the stream runs in the background.
        _ = StartStreamingAsync(followedDriverNumber);
    }

    private async Task StartStreamingAsync(int? followedDriverNumber)
    {
        // The followed driver is updated before the old stream is cancelled, so the new setting
        // takes effect even while reconnecting.
        ViewModel.SetFollowedDriver(followedDriverNumber);
        // Keep existing rows while a new stream connects.
        _streamCts?.Cancel();
        // Any earlier run is cancelled first, so at most one set of streams feeds the view model
        // from this window.
        _streamCts = new CancellationTokenSource();
        var ct = _streamCts.Token;
        try
        {
            // Session info and drivers are fetched before the streams open, so rows exist before
            // timing updates arrive.
            var sessionInfo = await _sessionClient.GetSessionInfoAsync(new SessionRequest(), cancellationToken: ct);
            var drivers = await _sessionClient.GetDriversAsync(new SessionRequest(), cancellationToken: ct);
            DispatcherQueue.TryEnqueue(() =>
            {
                ViewModel.ApplySessionInfo(sessionInfo);
                ViewModel.ApplyDrivers(drivers);
                ApplyRaceState(RaceStateVisual.From(sessionInfo.Status));
            });

            // Both calls share the run's token; `using` disposes them once both readers finish.
            using var timingCall = _timingClient.StreamTiming(new SessionRequest(), cancellationToken: ct);
            using var raceControlCall = _timingClient.StreamRaceControl(new SessionRequest(), cancellationToken: ct);
            // The refresh loop is not awaited; it stops when this run's token is cancelled.
            _ = RefreshSessionAsync(sessionInfo.SessionId, drivers.Drivers.Count, ct);
            await Task.WhenAll(
                ReadTimingStreamAsync(timingCall, ct),
                ReadRaceControlStreamAsync(raceControlCall, ct));
        }
        catch (RpcException) when (ct.IsCancellationRequested)
        {
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (RpcException)
        {
            // Any other RPC failure cancels this run's token, ending the refresh loop and the
            // remaining stream, and shows "FLUX INDISPONIBLE" in grey.
            _streamCts.Cancel();
            DispatcherQueue.TryEnqueue(() => ApplyRaceState(new RaceStateVisual("FLUX INDISPONIBLE", Colors.Gray, true, true)));
        }
    }

    /// <summary>
    /// Polls every 5 s. Drivers are refetched only if the session ID changed or no drivers were
    /// known yet, so a first fetch of 0 drivers is retried on the next tick. Rows are cleared only
    /// when the ID actually changes.
    /// </summary>
    private async Task RefreshSessionAsync(string sessionId, int driverCount, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), token);
            try
            {
                var session = await _sessionClient.GetSessionInfoAsync(new SessionRequest(), cancellationToken: token);
                if (session.SessionId == sessionId && driverCount > 0)
                    continue;
                var drivers = await _sessionClient.GetDriversAsync(new SessionRequest(), cancellationToken: token);
                var changed = session.SessionId != sessionId;
                DispatcherQueue.TryEnqueue(() =>
                {
                    if (changed) ViewModel.ClearRows();
                    ViewModel.ApplySessionInfo(session);
                    ViewModel.ApplyDrivers(drivers);
                    ApplyRaceState(RaceStateVisual.From(session.Status));
                });
                // Updates the locals so the next comparison uses the latest session and driver
                // count.
                sessionId = session.SessionId;
                driverCount = drivers.Drivers.Count;
            }
            catch (RpcException ex) when (ex.StatusCode is StatusCode.DeadlineExceeded or StatusCode.Unavailable)
            {
            }
        }
    }

    private async Task ReadTimingStreamAsync(AsyncServerStreamingCall<TimingUpdate> call, CancellationToken token)
    {
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
        {
            // Each update is applied on the UI thread as a one-element collection.
            DispatcherQueue.TryEnqueue(() => ViewModel.ApplyTimingUpdates([update]));
        }
    }

    private async Task ReadRaceControlStreamAsync(AsyncServerStreamingCall<RaceControlMessage> call, CancellationToken token)
    {
        await foreach (var message in call.ResponseStream.ReadAllAsync(token))
        {
            // The visual is computed on the reading thread, and only applying it is queued to the
            // UI thread.
            var state = RaceStateVisual.From(message.Flag);
            DispatcherQueue.TryEnqueue(() => ApplyRaceState(state));
        }
    }
}
