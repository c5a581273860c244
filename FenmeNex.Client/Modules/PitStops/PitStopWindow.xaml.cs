/*
 * Shows a floating window with the live pit stops of the current session and a detail view for one
 * driver chosen through the shared DriverSelectionCoordinator. StartStreaming first loads the
 * session and its drivers onto the UI thread. It then runs four gRPC server streams side by side,
 * along with a five-second session poll. Timing, pit and race-control updates are posted to the
 * dispatcher one at a time. Telemetry is only cached in a concurrent dictionary, and a 100 ms
 * timer renders it for the selected driver. Window size and position are restored from
 * AppSettingsStore under "PitStops" and saved again once moves or resizes settle.
 */
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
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
using Microsoft.UI.Xaml.Hosting;
using SessionServiceClient = FenmeNex.Contracts.Session.SessionService.SessionServiceClient;
using TimingServiceClient = FenmeNex.Contracts.Timing.TimingService.TimingServiceClient;

namespace FenmeNex.Client.Modules.PitStops;

public sealed partial class PitStopWindow : Window
{
    /// <summary>
    /// Raised with false only by the context menu's hide item; the subscriber decides what hiding
    /// means.
    /// </summary>
    public event EventHandler<bool>? ModuleVisibilityRequested;
    public event EventHandler? ControlCenterRequested;

    /// <summary>
    /// Pixel sizes for the three presets; ApplySize maps any ModuleSize other than Compact or Large
    /// to MediumSize.
    /// </summary>
    private static readonly (int Width, int Height) CompactSize = (360, 360);
    private static readonly (int Width, int Height) MediumSize = (650, 480);
    private static readonly (int Width, int Height) LargeSize = (820, 600);
    private readonly SessionServiceClient _sessionClient;
    private readonly TimingServiceClient _timingClient;
    private readonly AppSettingsStore _settingsStore;
    private readonly DriverSelectionCoordinator _selectionCoordinator;
    private DispatcherQueueTimer? _persistTimer;
    private CancellationTokenSource? _streamCts;
    /// <summary>
    /// Keyed by driver number and touched only on the UI thread, from InitializeDrivers and from
    /// dispatched callbacks, so a plain Dictionary is enough.
    /// </summary>
    private readonly Dictionary<int, PitDriverViewModel> _drivers = new();
    /// <summary>
    /// Written by the telemetry reader off the UI thread and read by the render timer on it. Each
    /// write replaces the previous update for that driver, so intermediate samples are never shown.
    /// </summary>
    private readonly ConcurrentDictionary<int, DriverTelemetryUpdate> _latestTelemetry = new();
    /// <summary>
    /// Bound to PitStopList; AddPitStopRecord keeps the newest record at index 0 and caps the list
    /// at 30.
    /// </summary>
    private readonly ObservableCollection<PitStopRecordViewModel> _pitStops = new();
    private readonly GlassBackdrop _glassBackdrop = new();
    private readonly DispatcherQueueTimer _renderTimer;
    private PitDriverViewModel? _selectedDriver;
    private AppWindow? _appWindow;
    /// <summary>
    /// The chosen preset, which is persisted with the window. It keeps the loaded value even when a
    /// stored custom width and height were applied instead of the preset.
    /// </summary>
    private ModuleSize _size = ModuleSize.Medium;

    public PitStopWindow(
        SessionServiceClient sessionClient,
        TimingServiceClient timingClient,
        AppSettingsStore settingsStore,
        DriverSelectionCoordinator selectionCoordinator)
    {
        // Wires the list, the backdrop and the title bar, restores the window geometry, subscribes
        // to shared selection and starts the render timer; no data arrives until StartStreaming is
        // called.
        InitializeComponent();
        WindowBrand.Apply(this);
        _sessionClient = sessionClient;
        _timingClient = timingClient;
        _settingsStore = settingsStore;
        _selectionCoordinator = selectionCoordinator;
        PitStopList.ItemsSource = _pitStops;
        _glassBackdrop.SetDarkness(0.055);
        SystemBackdrop = _glassBackdrop;
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarDragRegion);
        ConfigureNativeWindow();
        // Removed again in Closed, so the coordinator keeps no handler pointing at a closed
        // window.
        _selectionCoordinator.SelectionChanged += OnSharedSelectionChanged;
        // Telemetry reaches the UI at most ten times a second, however fast the stream sends it.
        _renderTimer = DispatcherQueue.CreateTimer();
        _renderTimer.Interval = TimeSpan.FromMilliseconds(100);
        _renderTimer.Tick += (_, _) => RenderSelectedTelemetry();
        _renderTimer.Start();
        Closed += (_, _) =>
        {
            // Cancelling ends all four stream reads and the refresh loop; StartStreamingAsync then
            // swallows the resulting exceptions because the token is cancelled.
            _streamCts?.Cancel();
            _renderTimer.Stop();
            _persistTimer?.Stop();
            _selectionCoordinator.SelectionChanged -= OnSharedSelectionChanged;
        };
    }

    /// <summary>
    /// Fire-and-forget: StartStreamingAsync catches its own expected exceptions.
    /// </summary>
    public void StartStreaming() => _ = StartStreamingAsync();

    private async Task StartStreamingAsync()
    {
        // A repeated call cancels the previous run first, so only one set of streams feeds the
        // window at a time.
        _streamCts?.Cancel();
        _streamCts = new CancellationTokenSource();
        var token = _streamCts.Token;
        try
        {
            // The session and the drivers are applied on the UI thread before any stream opens, so
            // early stream updates find their drivers in _drivers.
            var session = await _sessionClient.GetSessionInfoAsync(new SessionRequest(), cancellationToken: token);
            var drivers = await _sessionClient.GetDriversAsync(new SessionRequest(), cancellationToken: token);

            await RunOnUiAsync(() => InitializeDrivers(session, drivers));

            // Each call is disposed when the method leaves, whether the readers finished or one of
            // them threw.
            using var timing = _timingClient.StreamTiming(new SessionRequest(), cancellationToken: token);
            using var pits = _timingClient.StreamPitStops(new SessionRequest(), cancellationToken: token);
            using var telemetry = _timingClient.StreamDriverTelemetry(new SessionRequest(), cancellationToken: token);
            using var raceControl = _timingClient.StreamRaceControl(new SessionRequest(), cancellationToken: token);
            // Not awaited: the poll runs beside the streams and stops through the same token.
            _ = RefreshSessionAsync(session.SessionId, drivers.Drivers.Count, token);
            // An RpcException from any reader reaches the catch blocks below only once WhenAll
            // completes.
            await Task.WhenAll(
                ReadTimingAsync(timing, token),
                ReadPitsAsync(pits, token),
                ReadTelemetryAsync(telemetry, token),
                ReadRaceControlAsync(raceControl, token));
        }
        catch (RpcException) when (token.IsCancellationRequested)
        {
            // Module closed or window dispose cancelled streaming.
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Module closed or window dispose cancelled streaming.
        }
        catch (RpcException)
        {
            // Cancelling here stops the refresh loop and any reader still running before the
            // message is shown.
            _streamCts.Cancel();
            // Posted because after the awaits this code may not be on the UI thread.
            DispatcherQueue.TryEnqueue(() => ShowUnavailable("PIT WALL INDISPONIBLE"));
        }
    }

    /// <summary>
    /// Every five seconds it checks whether the session id has changed. With the same id and at
    /// least one known driver, it does nothing else. Otherwise it refetches the drivers: a session
    /// that began with zero drivers is re-queried every five seconds until some appear.
    /// Cancellation makes Task.Delay throw, which ends the loop, and this task is discarded by its
    /// caller.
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
                // Pit records and cached telemetry are cleared only for a new session id; a driver
                // refetch within the same session keeps them.
                var changed = session.SessionId != sessionId;
                await RunOnUiAsync(() =>
                {
                    if (changed)
                    {
                        _pitStops.Clear();
                        _latestTelemetry.Clear();
                        PitEmptyPanel.Visibility = Visibility.Visible;
                    }
                    InitializeDrivers(session, drivers);
                });
                // Updated only after the UI has applied the new data; a caught DeadlineExceeded or
                // Unavailable leaves the old values, so the next tick tries again.
                sessionId = session.SessionId;
                driverCount = drivers.Drivers.Count;
            }
            catch (RpcException exception) when (
                exception.StatusCode == StatusCode.DeadlineExceeded ||
                exception.StatusCode == StatusCode.Unavailable)
            {
                // Bridge slow or restarting: retry on the next refresh.
            }
        }
    }

    /// <summary>
    /// Replaces every driver view model with a new instance, then re-resolves the selection against
    /// the new map through ApplySelection. For NoEvent it shows the message and returns before that
    /// selection step.
    /// </summary>
    private void InitializeDrivers(SessionInfo session, DriverList list)
    {
        _drivers.Clear();
        foreach (var driver in list.Drivers)
        {
            _drivers[driver.DriverNumber] = PitDriverViewModel.From(driver);
        }

        UnavailablePanel.Visibility = session.Status == SessionStatus.NoEvent
            ? Visibility.Visible
            : Visibility.Collapsed;
        if (session.Status == SessionStatus.NoEvent)
        {
            UnavailableText.Text = "IL N’Y A PAS DE COURSE ACTUELLEMENT";
            return;
        }

        ApplySelection(_selectionCoordinator.SelectedDriverNumber);
    }

    /// <summary>
    /// Each update is posted separately; the TryEnqueue result is ignored, so an update the queue
    /// refuses is dropped.
    /// </summary>
    private async Task ReadTimingAsync(AsyncServerStreamingCall<TimingUpdate> call, CancellationToken token)
    {
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
        {
            DispatcherQueue.TryEnqueue(() => ApplyTiming(update));
        }
    }

    private async Task ReadPitsAsync(AsyncServerStreamingCall<PitStopEvent> call, CancellationToken token)
    {
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                // Pit events for driver numbers missing from _drivers are ignored.
                if (_drivers.TryGetValue(update.DriverNumber, out var driver))
                {
                    driver.ApplyPitStop(update);
                    AddPitStopRecord(driver, update);
                }
            });
        }
    }

    private async Task ReadTelemetryAsync(AsyncServerStreamingCall<DriverTelemetryUpdate> call, CancellationToken token)
    {
        // No UI work here; only the newest update per driver is kept for the render timer.
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
            _latestTelemetry[update.DriverNumber] = update;
    }

    private async Task ReadRaceControlAsync(AsyncServerStreamingCall<RaceControlMessage> call, CancellationToken token)
    {
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                // SessionEnded shows the panel and any other flag hides it, even when
                // InitializeDrivers showed it for NoEvent.
                var noCurrentCompetition = update.Flag == TrackFlag.SessionEnded;
                UnavailablePanel.Visibility = noCurrentCompetition ? Visibility.Visible : Visibility.Collapsed;
                if (noCurrentCompetition)
                    UnavailableText.Text = "IL N’Y A PAS DE COURSE ACTUELLEMENT";
            });
        }
    }

    private void ApplyTiming(TimingUpdate update)
    {
        // Timing for an unknown driver number is ignored.
        if (!_drivers.TryGetValue(update.DriverNumber, out var driver)) return;
        driver.ApplyTiming(update);
        // For these statuses, the coordinator gets this driver's number and, as candidates, the
        // numbers of drivers whose ContentOpacity exceeds 0.5, with this window as the source.
        if (update.RaceStatus is DriverRaceStatus.Retired or DriverRaceStatus.Out or DriverRaceStatus.Stopped)
        {
            _selectionCoordinator.ReplaceRetiredDriver(
                update.DriverNumber,
                _drivers.Values.Where(item => item.ContentOpacity > .5d).Select(item => item.DriverNumber),
                this);
        }
    }

    private void AddPitStopRecord(PitDriverViewModel driver, PitStopEvent update)
    {
        // Rows are matched by driver, lap text and stop text, so a repeated event for the same
        // stop updates the row in place. Because StopNumber is raised to at least 1, StopNumber 0
        // and 1 on the same lap share the row "ARRÊT 1".
        var lap = $"TOUR {update.LapNumber}";
        var stopText = $"ARRÊT {Math.Max(1, update.StopNumber)}";
        var existing = _pitStops.FirstOrDefault(item =>
            item.DriverNumber == driver.DriverNumber &&
            item.LapText == lap &&
            item.StopText == stopText);
        if (existing is not null)
        {
            // Example: 2.4 s with 21.37 s in the lane gives "2.400 s" and "VOIE 21.4 s", with the
            // current culture's decimal separator.
            existing.DurationText = $"{update.StopDurationSeconds:0.000} s";
            existing.LaneTimeText = $"VOIE {update.PitLaneDurationSeconds:0.0} s";
            existing.ApplyTyres(update);
            return;
        }

        var before = PitDriverViewModel.TyreVisual(update.TyreBefore);
        var after = PitDriverViewModel.TyreVisual(update.TyreAfter);
        // Inserted at the top, and the trim loop removes from the end, so once there are more than
        // 30 records the oldest are dropped.
        _pitStops.Insert(0, new PitStopRecordViewModel
        {
            DriverNumber = driver.DriverNumber,
            Code = driver.Code,
            HeadshotUri = driver.HeadshotUri,
            LapText = lap,
            DurationText = $"{update.StopDurationSeconds:0.000} s",
            LaneTimeText = $"VOIE {update.PitLaneDurationSeconds:0.0} s",
            StopText = stopText,
            TyreBeforeLetter = before.Letter,
            TyreBeforeBrush = before.Brush,
            TyreAfterLetter = after.Letter,
            TyreAfterBrush = after.Brush,
            IsFastStop = update.IsFastStop
        });
        while (_pitStops.Count > 30) _pitStops.RemoveAt(_pitStops.Count - 1);
        // Any record, new or updated in place, hides the empty-state panel.
        PitEmptyPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Lets background code await an action run on the UI thread. Exceptions thrown by the action
    /// flow to the awaiter, and the task is cancelled if the queue refuses the work.
    /// RunContinuationsAsynchronously keeps the awaiting continuation from running inline inside
    /// the dispatched callback.
    /// </summary>
    private Task RunOnUiAsync(Action action)
    {
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(() =>
        {
            try
            {
                action();
                completion.SetResult();
            }
            catch (Exception exception)
            {
                completion.SetException(exception);
            }
        }))
        {
            completion.SetCanceled();
        }
        return completion.Task;
    }

    private void ShowUnavailable(string text)
    {
        UnavailableText.Text = text;
        UnavailablePanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Gets the AppWindow from the HWND, styles the caption buttons and makes the window always on
    /// top, resizable and not maximizable. The persist timer is created before geometry is restored
    /// and before Changed is subscribed, because the handler uses it.
    /// </summary>
    private void ConfigureNativeWindow()
    {
        var handle = Win32Window.GetHwnd(this);
        var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(handle);
        _appWindow = AppWindow.GetFromWindowId(windowId);
        _appWindow.TitleBar.ButtonBackgroundColor = Colors.Transparent;
        _appWindow.TitleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
        _appWindow.TitleBar.ButtonForegroundColor = Colors.White;
        _appWindow.TitleBar.ButtonInactiveForegroundColor = ColorHelper.FromArgb(140, 255, 255, 255);
        if (_appWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsAlwaysOnTop = true;
            presenter.IsResizable = true;
            presenter.IsMaximizable = false;
            presenter.IsMinimizable = true;
        }
        Win32Window.EnableDwmCornerRounding(handle);
        // A one-shot 450 ms timer restarted on every move or resize, so the state is saved once,
        // 450 ms after the last change.
        _persistTimer = DispatcherQueue.CreateTimer();
        _persistTimer.Interval = TimeSpan.FromMilliseconds(450);
        _persistTimer.IsRepeating = false;
        _persistTimer.Tick += (_, _) => PersistState();

        var state = _settingsStore.Load().Modules.GetValueOrDefault("PitStops", new ModuleState());
        _size = state.Size;
        // The stored pixel size is used only when both sides are at least 300. For example,
        // 280×500 falls back to the stored preset.
        if (state.Width >= 300 && state.Height >= 300)
            _appWindow.Resize(new Windows.Graphics.SizeInt32((int)state.Width, (int)state.Height));
        else
            ApplySize(state.Size);
        // Moved after resizing because GetVisiblePosition clamps using the current
        // _appWindow.Size.
        _appWindow.Move(GetVisiblePosition(state));
        _appWindow.Changed += (_, args) =>
        {
            if (!args.DidPositionChange && !args.DidSizeChange) return;
            _persistTimer.Stop();
            _persistTimer.Start();
        };
    }
    public void BringToFront()
    {
        // A minimized window is restored before Activate.
        if (_appWindow?.Presenter is OverlappedPresenter p && p.State == OverlappedPresenterState.Minimized)
            p.Restore();

        Activate();
    }

    private Windows.Graphics.PointInt32 GetVisiblePosition(ModuleState state)
    {
        // Non-finite stored coordinates fall back to (350, 100). The work area is taken from the
        // display under the window's centre, or the nearest one, and the position is clamped so
        // the window fits inside it. Math.Max keeps the upper bound no lower than the lower bound
        // when the window is larger than the area. Example: a work area at X 0 and 1920 wide, with
        // a 650-wide window and a stored x of 1800, gives 1270.
        if (_appWindow is null) return new(350, 100);
        var x = double.IsFinite(state.X) ? (int)state.X : 350;
        var y = double.IsFinite(state.Y) ? (int)state.Y : 100;
        var area = DisplayArea.GetFromPoint(
            new Windows.Graphics.PointInt32(x + _appWindow.Size.Width / 2, y + _appWindow.Size.Height / 2),
            DisplayAreaFallback.Nearest).WorkArea;
        return new Windows.Graphics.PointInt32(
            Math.Clamp(x, area.X, Math.Max(area.X, area.X + area.Width - _appWindow.Size.Width)),
            Math.Clamp(y, area.Y, Math.Max(area.Y, area.Y + area.Height - _appWindow.Size.Height)));
    }

    private void ApplySize(ModuleSize size)
    {
        _size = size;
        // Any value other than Compact or Large resizes to the medium preset.
        var (width, height) = size switch
        {
            ModuleSize.Compact => CompactSize,
            ModuleSize.Large => LargeSize,
            _ => MediumSize
        };
        _appWindow?.Resize(new Windows.Graphics.SizeInt32(width, height));
    }

    private void PersistState()
    {
        // A window whose X position is at or below -10000 is not saved.
        if (_appWindow is null || _appWindow.Position.X <= -10000) return;
        // Reloads the full settings and replaces only the "PitStops" entry, so the other modules'
        // entries are written back as loaded; Visible is always stored as true.
        var settings = _settingsStore.Load();
        settings.Modules["PitStops"] = new ModuleState
        {
            Visible = true,
            X = _appWindow.Position.X,
            Y = _appWindow.Position.Y,
            Size = _size,
            Width = _appWindow.Size.Width,
            Height = _appWindow.Size.Height
        };
        _settingsStore.Save(settings);
    }

    private void OnRightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
    {
        // The menu is rebuilt on each right tap, so the check marks always reflect the current
        // _size. Choosing a size saves at once instead of waiting for the debounce.
        var flyout = new MenuFlyout();
        foreach (var (label, size) in new[] { ("Compact", ModuleSize.Compact), ("Medium", ModuleSize.Medium), ("Large", ModuleSize.Large) })
        {
            var item = new ToggleMenuFlyoutItem { Text = label, IsChecked = _size == size };
            item.Click += (_, _) =>
            {
                ApplySize(size);
                PersistState();
            };
            flyout.Items.Add(item);
        }
        flyout.Items.Add(new MenuFlyoutSeparator());
        var controlCenter = new MenuFlyoutItem { Text = "Ouvrir le cockpit" };
        controlCenter.Click += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        flyout.Items.Add(controlCenter);
        var hide = new MenuFlyoutItem { Text = "Masquer ce module" };
        hide.Click += (_, _) =>
        {
            ModuleVisibilityRequested?.Invoke(this, false);
        };
        flyout.Items.Add(hide);
        flyout.ShowAt(RootGrid);
    }

    private void OnPitStopItemClicked(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is PitStopRecordViewModel record)
        {
            // Does not call ApplySelection directly; the view changes only through
            // OnSharedSelectionChanged.
            _selectionCoordinator.Select(record.DriverNumber, this);
        }
    }

    private void OnShowAllClicked(object sender, RoutedEventArgs e) =>
        _selectionCoordinator.Select(null, this);

    private void OnSharedSelectionChanged(object? sender, DriverSelectionChangedEventArgs e)
    {
        // Always posted to the dispatcher, so the selection is applied on the UI thread whichever
        // thread raises the event.
        DispatcherQueue.TryEnqueue(() => ApplySelection(e.DriverNumber));
    }

    private void ApplySelection(int? driverNumber)
    {
        // A null or unknown number clears the selection. The cached telemetry is applied right
        // away, so the detail view does not wait up to 100 ms for the next timer tick.
        _selectedDriver = driverNumber is { } number && _drivers.TryGetValue(number, out var driver) ? driver : null;
        foreach (var item in _drivers.Values) item.IsSelected = ReferenceEquals(item, _selectedDriver);
        DetailPanel.DataContext = _selectedDriver;
        DetailScroller.Visibility = _selectedDriver is null
            ? Visibility.Collapsed : Visibility.Visible;
        EmptyPanel.Visibility = _selectedDriver is null
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        if (_selectedDriver is not null &&
            _latestTelemetry.TryGetValue(_selectedDriver.DriverNumber, out var telemetry))
            _selectedDriver.ApplyTelemetry(telemetry);
        if (_selectedDriver is not null) AnimateDetailEntrance();

        // Run again because the narrow layout depends on whether a driver is selected.
        ApplyResponsiveLayout(RootGrid.ActualWidth, RootGrid.ActualHeight);
    }

    private void RenderSelectedTelemetry()
    {
        if (_selectedDriver is null) return;
        if (_latestTelemetry.TryGetValue(_selectedDriver.DriverNumber, out var telemetry))
            _selectedDriver.ApplyTelemetry(telemetry);
    }

    private void OnRootSizeChanged(object sender, SizeChangedEventArgs e) =>
        ApplyResponsiveLayout(e.NewSize.Width, e.NewSize.Height);

    /// <summary>
    /// Breakpoints on the root width. Below 610 a single pane switches between the list and the
    /// detail. For example, at 500 with a driver selected, the left column gets width 0, the detail
    /// takes all the space and the back button shows. From 610 up, both panes share a 0.39/0.61
    /// star split. The team text hides below 520, the last-stop metric below 390, the badge below
    /// 370 and the settings button below 270.
    /// </summary>
    private void ApplyResponsiveLayout(double width, double height)
    {
        PitBadge.Visibility = width < 370 ? Visibility.Collapsed : Visibility.Visible;
        SettingsButton.Visibility = width < 270 ? Visibility.Collapsed : Visibility.Visible;

        if (width < 610)
        {
            var showingDetail = _selectedDriver is not null;
            LeftColumn.Width = showingDetail ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            DetailColumn.Width = showingDetail ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            LeftPane.Visibility = showingDetail ? Visibility.Collapsed : Visibility.Visible;
            DetailPane.Visibility = showingDetail ? Visibility.Visible : Visibility.Collapsed;
            CompactBackButton.Visibility = showingDetail ? Visibility.Visible : Visibility.Collapsed;
            Grid.SetColumn(StintsCard, 0);
            Grid.SetColumnSpan(StintsCard, 2);
            Grid.SetRow(SecondaryStats, 1);
            Grid.SetColumn(SecondaryStats, 0);
            Grid.SetColumnSpan(SecondaryStats, 2);
            StrategySecondRow.Height = GridLength.Auto;
        }
        else
        {
            LeftColumn.Width = new GridLength(.39, GridUnitType.Star);
            DetailColumn.Width = new GridLength(.61, GridUnitType.Star);
            LeftPane.Visibility = DetailPane.Visibility = Visibility.Visible;
            CompactBackButton.Visibility = Visibility.Collapsed;
            Grid.SetColumnSpan(StintsCard, 1);
            Grid.SetRow(SecondaryStats, 0);
            Grid.SetColumn(SecondaryStats, 1);
            Grid.SetColumnSpan(SecondaryStats, 1);
            StrategySecondRow.Height = new GridLength(0);
        }

        DetailTeamText.Visibility = width < 520 ? Visibility.Collapsed : Visibility.Visible;
        var hideLastStop = width < 390;
        LastStopColumn.Width = hideLastStop ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        LastStopMetric.Visibility = hideLastStop ? Visibility.Collapsed : Visibility.Visible;
        SecondaryStats.Visibility = Visibility.Visible;
        LapHistoryCard.Visibility = Visibility.Visible;
    }

    private void OnControlCenterClicked(object sender, RoutedEventArgs e) =>
        ControlCenterRequested?.Invoke(this, EventArgs.Empty);

    private void AnimateDetailEntrance()
    {
        // Scales from 97.5% to 100% over 260 ms around a pivot at the panel's horizontal centre,
        // 20 px from the top, using its ActualWidth at call time.
        var visual = ElementCompositionPreview.GetElementVisual(DetailPanel);
        visual.CenterPoint = new System.Numerics.Vector3((float)DetailPanel.ActualWidth / 2f, 20f, 0f);
        var scale = visual.Compositor.CreateVector3KeyFrameAnimation();
        scale.InsertKeyFrame(0f, new System.Numerics.Vector3(.975f, .975f, 1f));
        scale.InsertKeyFrame(1f, System.Numerics.Vector3.One);
        scale.Duration = TimeSpan.FromMilliseconds(260);
        visual.StartAnimation("Scale", scale);
    }
}
