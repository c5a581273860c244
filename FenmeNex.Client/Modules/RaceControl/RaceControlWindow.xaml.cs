/*
 * Shows a floating, always-on-top window that streams race-control events from a gRPC timing
 * service and plays radio clips on demand. StartStreaming loads the session and driver list, opens
 * the server stream, and starts a five-second session poll. Feed items are moved onto the UI
 * dispatcher before AddEvent keeps the newest 100 unique items and rebuilds the filtered list.
 * Radio fetches share a request counter that every stop increments, so a fetch that finishes late
 * sees a newer value and drops its result. Window size and position are restored from settings and
 * saved 450 ms after the last move or resize.
 */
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
using Microsoft.UI.Xaml.Media;
using System.Collections.ObjectModel;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics;
using Windows.Media.Core;
using Windows.Storage.Streams;

namespace FenmeNex.Client.Modules.RaceControl;

public sealed partial class RaceControlWindow : Window
{
    /// <summary>
    /// Pixel sizes for the three presets. ApplySize uses them when the saved width and height are
    /// too small, or when the user picks a size from the context menu.
    /// </summary>
    private static readonly (int Width, int Height) CompactSize = (330, 390);
    private static readonly (int Width, int Height) MediumSize = (440, 520);
    private static readonly (int Width, int Height) LargeSize = (590, 650);

    /// <summary>
    /// Generation counter for radio playback. OnPlayRadioClicked keeps the value it sets, and
    /// StopRadioPlayback increments it, so an await that resumes after a later click or stop sees a
    /// mismatch and returns.
    /// </summary>
    private int _radioRequest;
    private string _radioTitle = "";
    /// <summary>
    /// Debounce timer. It restarts on every move or resize, so PersistState runs only once the
    /// window has stayed still for 450 ms.
    /// </summary>
    private DispatcherQueueTimer? _persistTimer;
    private AppWindow? _appWindow;
    private ModuleSize _size = ModuleSize.Medium;
    private readonly SessionService.SessionServiceClient _sessionClient;
    private readonly TimingService.TimingServiceClient _timingClient;
    private readonly AppSettingsStore _settingsStore;
    private readonly GlassBackdrop _glassBackdrop = new();
    private readonly DriverSelectionCoordinator _selectionCoordinator;
    /// <summary>
    /// Newest-first list of at most 100 events and the source for filtering. _visibleItems is the
    /// bound subset that RefreshFilter rebuilds.
    /// </summary>
    private readonly List<RaceControlItemViewModel> _allItems = [];
    private readonly ObservableCollection<RaceControlItemViewModel> _visibleItems = [];
    /// <summary>
    /// Maps a driver number to its code and name for RaceControlItemViewModel.From. Names are
    /// resolved when an event arrives, and the session poll replaces the map as a whole.
    /// </summary>
    private readonly Dictionary<int, (string LetterCode, string Name)> _drivers = [];
    private CancellationTokenSource? _streamCts;
    private CancellationTokenSource? _toastCts;
    private CancellationTokenSource? _playbackCts;
    private InMemoryRandomAccessStream? _radioStream;
    /// <summary>
    /// Cleared by OnRootSizeChanged when the root is narrower than 430, so warnings raise no toast
    /// in small layouts.
    /// </summary>
    private bool _canShowToast = true;
    /// <summary>
    /// Null means every feed type is shown.
    /// </summary>
    private RaceControlFeedType? _filter;
    private bool _compactLayout;
    public event EventHandler<bool>? ModuleVisibilityRequested;
    public event EventHandler? ControlCenterRequested;

    public RaceControlWindow(SessionService.SessionServiceClient sessionClient, TimingService.TimingServiceClient timingClient, AppSettingsStore settingsStore, DriverSelectionCoordinator selectionCoordinator)
    {
        InitializeComponent();
        WindowBrand.Apply(this);
        _sessionClient = sessionClient;
        _timingClient = timingClient;
        _settingsStore = settingsStore;
        _selectionCoordinator = selectionCoordinator;
        EventList.ItemsSource = _visibleItems;
        // Translation must be enabled on the element before AnimateNewEvent can animate its
        // "Translation" property.
        ElementCompositionPreview.SetIsTranslationEnabled(EventList, true);
        _glassBackdrop.SetDarkness(0.055);
        SystemBackdrop = _glassBackdrop;
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarDragRegion);
        ConfigureNativeWindow();
        // Closing cancels the feed, any toast and the playback timer. The interface is not updated
        // because the window is going away.
        Closed += (_, _) => { _streamCts?.Cancel(); _toastCts?.Cancel(); StopRadioPlayback(updateInterface: false); _persistTimer?.Stop(); };
    }

    /// <summary>
    /// Fire-and-forget call, because StartStreamingAsync handles its own RPC and cancellation
    /// errors.
    /// </summary>
    public void StartStreaming() => _ = StartStreamingAsync();

    private async void OnPlayRadioClicked(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not RaceControlItemViewModel item) return;
        // The stop runs first and increments the counter, so a clip still loading becomes stale.
        // The new request then takes the next value.
        StopRadioPlayback(updateInterface: false);
        var request = ++_radioRequest;
        // These returns come after the stop, so clicking an item without radio still ends the
        // current playback.
        if (!item.HasRadio) return;
        if (RadioPlayer.MediaPlayer is null) return;

        NowPlayingTitle.Text = "CHARGEMENT DE L’ÉCHANGE RADIO";
        NowPlayingBar.Visibility = Visibility.Visible;
        try
        {
            // A fetch slower than 45 seconds fails with DeadlineExceeded, which the first catch
            // handles.
            var clip = await _timingClient.GetRadioClipAsync(new RadioClipRequest { ClipId = item.RadioClipId }, deadline: DateTime.UtcNow.AddSeconds(45));
            // The user may have started another clip or closed the bar during the fetch. Returning
            // here keeps that newer state from being overwritten.
            if (request != _radioRequest) return;
            if (clip.AudioData.IsEmpty) throw new InvalidDataException("Empty radio clip.");
            var stream = new InMemoryRandomAccessStream();
            // Stored so StopRadioPlayback can dispose it when playback ends or is replaced.
            _radioStream = stream;
            await stream.WriteAsync(clip.AudioData.ToByteArray().AsBuffer());
            stream.Seek(0);
            var media = MediaSource.CreateFromStream(stream, clip.ContentType);
            // StopRadioPlayback removes the player handlers, so they must be attached again for
            // each clip.
            AttachPlaybackEvents();
            RadioPlayer.Source = media;
            _radioTitle = $"ÉCOUTE · DRIVER {(item.DriverNumber == 0 ? "F1" : item.DriverNumber.ToString())}";
            NowPlayingTitle.Text = "CHARGEMENT DU STREAM AUDIO";
            _ = media.OpenAsync();
            RadioPlayer.MediaPlayer?.Play();
            // Fallback that hides the bar if neither an ended nor a failed event arrives. It uses
            // the clip length plus 1800 ms, or 12000 ms when the length is unknown. For example, a
            // 5000 ms clip gives 6800, and SchedulePlaybackFallback turns that into an 8000 ms
            // delay.
            SchedulePlaybackFallback(item.RadioDurationMs > 0 ? item.RadioDurationMs + 1800 : 12000);
        }
        catch (RpcException ex) when (ex.StatusCode is StatusCode.Cancelled or StatusCode.DeadlineExceeded)
        {
            App.WriteDiagnostic("Radio.Cancelled", ex);
            if (request != _radioRequest) return;
            // A cancelled or timed-out fetch just closes the bar, while any other error shows a
            // message.
            StopRadioPlayback();
        }
        catch (Exception ex)
        {
            App.WriteDiagnostic("Radio.Play", ex);
            if (request != _radioRequest) return;
            // The bar stays visible so the error text can be read. SchedulePlaybackFallback(2500)
            // hides it after 3700 ms.
            StopRadioPlayback(updateInterface: false);
            NowPlayingTitle.Text = "LECTURE AUDIO INDISPONIBLE";
            NowPlayingBar.Visibility = Visibility.Visible;
            SchedulePlaybackFallback(2500);
        }
    }

    private void AttachPlaybackEvents()
    {
        // Removing each handler before adding it leaves exactly one subscription, even if this
        // runs twice without a stop in between.
        if (RadioPlayer.MediaPlayer is not { } player) return;
        player.MediaEnded -= OnRadioPlaybackEnded;
        player.MediaFailed -= OnRadioPlaybackFailed;
        player.MediaOpened -= OnRadioPlaybackOpened;
        player.MediaEnded += OnRadioPlaybackEnded;
        player.MediaFailed += OnRadioPlaybackFailed;
        player.MediaOpened += OnRadioPlaybackOpened;
    }

    /// <summary>
    /// MediaPlayer events may arrive off the UI thread, so each handler queues its work on the
    /// window's dispatcher. The title replaces the loading text only while a source is still set,
    /// which means no stop has run in the meantime.
    /// </summary>
    private void OnRadioPlaybackOpened(Windows.Media.Playback.MediaPlayer sender, object args) => DispatcherQueue.TryEnqueue(() =>
    {
        if (sender.Source is not null) NowPlayingTitle.Text = _radioTitle;
    });

    private void OnRadioPlaybackEnded(Windows.Media.Playback.MediaPlayer sender, object args) => DispatcherQueue.TryEnqueue(() =>
        StopRadioPlayback());

    private void OnRadioPlaybackFailed(Windows.Media.Playback.MediaPlayer sender, Windows.Media.Playback.MediaPlayerFailedEventArgs args) => DispatcherQueue.TryEnqueue(() =>
    {
        StopRadioPlayback();
        NowPlayingTitle.Text = "LECTURE AUDIO INDISPONIBLE";
        NowPlayingBar.Visibility = Visibility.Visible;
        SchedulePlaybackFallback(2500);
    });

    private void OnCloseRadioClicked(object sender, RoutedEventArgs e) => StopRadioPlayback();

    private void SchedulePlaybackFallback(int durationMs)
    {
        _playbackCts?.Cancel();
        _playbackCts = new CancellationTokenSource();
        var token = _playbackCts.Token;
        // The delay is the duration plus 1200 ms, clamped to 2500..60000. For example, 2500 gives
        // 3700 and 70000 gives 60000. Cancelling the previous token means only the latest schedule
        // can hide the bar.
        var delay = Math.Clamp(durationMs + 1200, 2500, 60000);
        _ = HidePlaybackAfterDelayAsync(delay, token);
    }

    /// <summary>
    /// If the token is cancelled by a new schedule or by StopRadioPlayback, the wait ends silently.
    /// Otherwise the stop is queued on the UI thread, and since it bumps the request counter, it
    /// also abandons a clip that is still loading.
    /// </summary>
    private async Task HidePlaybackAfterDelayAsync(int delayMs, CancellationToken token)
    {
        try
        {
            await Task.Delay(delayMs, token);
            DispatcherQueue.TryEnqueue(() => StopRadioPlayback());
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Invalidates any fetch in flight and cancels the fallback. Handlers are detached before the
    /// pause so this player raises no ended or failed callbacks afterwards. The stream is disposed
    /// after the source is cleared. With updateInterface false the bar stays visible for a caller
    /// that will show a message or load a new clip.
    /// </summary>
    private void StopRadioPlayback(bool updateInterface = true)
    {
        _radioRequest++;
        _playbackCts?.Cancel();
        _playbackCts?.Dispose();
        _playbackCts = null;
        if (RadioPlayer.MediaPlayer is { } player)
        {
            player.MediaEnded -= OnRadioPlaybackEnded;
            player.MediaFailed -= OnRadioPlaybackFailed;
            player.MediaOpened -= OnRadioPlaybackOpened;
            player.Pause();
        }
        RadioPlayer.Source = null;
        _radioStream?.Dispose();
        _radioStream = null;
        if (updateInterface)
        {
            NowPlayingBar.Visibility = Visibility.Collapsed;
        }
    }

    private async Task StartStreamingAsync()
    {
        // Cancelling the earlier source means a second call replaces the old feed and its poll
        // loop instead of running both.
        _streamCts?.Cancel();
        _streamCts = new CancellationTokenSource();
        var token = _streamCts.Token;
        try
        {
            var session = await _sessionClient.GetSessionInfoAsync(new SessionRequest(), cancellationToken: token);
            var drivers = await _sessionClient.GetDriversAsync(new SessionRequest(), cancellationToken: token);
            // Drivers are loaded before the stream opens, so the first events can show codes and
            // names.
            foreach (var driver in drivers.Drivers) _drivers[driver.DriverNumber] = (driver.Code, driver.FullName);
            // The call is disposed when ReadFeedAsync completes or throws.
            using var call = _timingClient.StreamRaceControlFeed(new SessionRequest(), cancellationToken: token);
            // The poll loop shares the stream token and is not awaited. It stops when the token is
            // cancelled here, on close or on restart.
            _ = RefreshSessionAsync(session.SessionId, drivers.Drivers.Count, token);
            await ReadFeedAsync(call, token);
        }
        catch (RpcException) when (token.IsCancellationRequested) { }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (RpcException)
        {
            // Any other RPC failure also cancels the token to stop the poll loop. The unavailable
            // message is queued to the dispatcher because this may run off the UI thread.
            _streamCts.Cancel();
            DispatcherQueue.TryEnqueue(() =>
            {
                EmptyText.Text = "FLUX DIRECTION DE COURSE INDISPONIBLE";
                EmptyPanel.Visibility = Visibility.Visible;
            });
        }
    }

    private async Task ReadFeedAsync(AsyncServerStreamingCall<RaceControlFeedItem> call, CancellationToken token)
    {
        // Each item is queued to the dispatcher, so AddEvent runs on the UI thread in arrival
        // order.
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
            DispatcherQueue.TryEnqueue(() => AddEvent(update));
    }

    /// <summary>
    /// Every five seconds, reloads drivers only when the session id has changed or the last load
    /// returned no drivers. Unavailable and DeadlineExceeded errors are retried on the next tick.
    /// Cancellation or any other RPC error ends the loop, and since the task is discarded, nothing
    /// observes that.
    /// </summary>
    private async Task RefreshSessionAsync(string sessionId, int driverCount, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), token);
            try
            {
                var session = await _sessionClient.GetSessionInfoAsync(new SessionRequest(), cancellationToken: token);
                if (session.SessionId == sessionId && driverCount > 0) continue;
                var drivers = await _sessionClient.GetDriversAsync(new SessionRequest(), cancellationToken: token);
                var changed = session.SessionId != sessionId;
                // Collections are only changed on the UI thread. Events are cleared only on a
                // session change, but the driver map is always replaced.
                DispatcherQueue.TryEnqueue(() =>
                {
                    if (changed)
                    {
                        _allItems.Clear();
                        _visibleItems.Clear();
                    }
                    _drivers.Clear();
                    foreach (var driver in drivers.Drivers) _drivers[driver.DriverNumber] = (driver.Code, driver.FullName);
                    RefreshFilter();
                });
                // Updated so the next tick compares against the session just loaded.
                sessionId = session.SessionId;
                driverCount = drivers.Drivers.Count;
            }
            catch (RpcException ex) when (ex.StatusCode is StatusCode.Unavailable or StatusCode.DeadlineExceeded) { }
        }
    }

    private void AddEvent(RaceControlFeedItem update)
    {
        // An event id already in the list is ignored. New items go to the front, and trimming from
        // the end drops the oldest beyond 100. Warning severity or higher also raises a toast.
        if (_allItems.Any(item => item.EventId == update.EventId)) return;
        var item = RaceControlItemViewModel.From(update, _drivers);
        _allItems.Insert(0, item);
        while (_allItems.Count > 100) _allItems.RemoveAt(_allItems.Count - 1);
        RefreshFilter();
        AnimateNewEvent();
        if (update.Severity >= RaceControlSeverity.Warning) _ = ShowToastAsync(item);
    }

    /// <summary>
    /// Cancelling the previous token makes a newer toast restart the animation. It fades in over 8
    /// steps of 22 ms, holds for 3.5 s, then fades out over 8 steps of 25 ms down to zero. A
    /// cancelled toast stops where it is, and the next one resets its opacity.
    /// </summary>
    private async Task ShowToastAsync(RaceControlItemViewModel item)
    {
        if (!_canShowToast) return;
        _toastCts?.Cancel();
        _toastCts = new CancellationTokenSource();
        var token = _toastCts.Token;
        try
        {
            ToastLabel.Text = item.StatusLabel;
            ToastTitle.Text = item.Title;
            EventToast.Opacity = 0;
            EventToast.Visibility = Visibility.Visible;
            for (var frame = 1; frame <= 8; frame++)
            {
                EventToast.Opacity = frame / 8d;
                await Task.Delay(22, token);
            }
            await Task.Delay(TimeSpan.FromSeconds(3.5), token);
            for (var frame = 7; frame >= 0; frame--)
            {
                EventToast.Opacity = frame / 8d;
                await Task.Delay(25, token);
            }
            EventToast.Visibility = Visibility.Collapsed;
        }
        catch (OperationCanceledException) { }
    }

    private void ConfigureNativeWindow()
    {
        // Gets the AppWindow from the native handle so the title bar, presenter and corner
        // rounding can be set.
        var hWnd = Win32Window.GetHwnd(this);
        var id = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hWnd);
        _appWindow = AppWindow.GetFromWindowId(id);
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
        Win32Window.EnableDwmCornerRounding(hWnd);
        _persistTimer = DispatcherQueue.CreateTimer();
        _persistTimer.Interval = TimeSpan.FromMilliseconds(450);
        _persistTimer.IsRepeating = false;
        _persistTimer.Tick += (_, _) => PersistState();
        // A missing entry falls back to a default ModuleState. Saved dimensions are used only if
        // they are at least 290 by 320, otherwise the size preset is applied.
        var state = _settingsStore.Load().Modules.GetValueOrDefault("RaceControl", new ModuleState());
        _size = state.Size;
        if (state.Width >= 290 && state.Height >= 320)
            _appWindow.Resize(new SizeInt32((int)state.Width, (int)state.Height));
        else
            ApplySize(state.Size);
        // The move comes after the resize because GetVisiblePosition uses the current size. The
        // Changed handler is attached after both steps, so restoring the window does not schedule
        // a save.
        _appWindow.Move(GetVisiblePosition(state));
        _appWindow.Changed += (_, args) =>
        {
            if (!args.DidPositionChange && !args.DidSizeChange) return;
            _persistTimer!.Stop();
            _persistTimer.Start();
        };
    }

    public void BringToFront()
    {
        // A minimized window is restored before Activate so it actually appears.
        if (_appWindow?.Presenter is OverlappedPresenter presenter && presenter.State == OverlappedPresenterState.Minimized)
            presenter.Restore();
        Activate();
    }

    private PointInt32 GetVisiblePosition(ModuleState state)
    {
        // Non-finite saved coordinates fall back to (80, 500). The display area is found from the
        // window centre, or the nearest one if the centre is off-screen. Clamping keeps the window
        // inside the work area, for example work area x 0, width 1920, window 440, saved x 1800
        // becomes 1480. Math.Max keeps the upper bound valid when the window is larger than the
        // area.
        if (_appWindow is null) return new PointInt32(80, 500);
        var x = double.IsFinite(state.X) ? (int)state.X : 80;
        var y = double.IsFinite(state.Y) ? (int)state.Y : 500;
        var area = DisplayArea.GetFromPoint(new PointInt32(
            x + _appWindow.Size.Width / 2,
            y + _appWindow.Size.Height / 2),
            DisplayAreaFallback.Nearest).WorkArea;

        return new PointInt32(
            Math.Clamp(x, area.X, Math.Max(area.X, area.X + area.Width - _appWindow.Size.Width)),
            Math.Clamp(y, area.Y, Math.Max(area.Y, area.Y + area.Height - _appWindow.Size.Height)));
    }

    private void ApplySize(ModuleSize size)
    {
        _size = size;
        // Any value other than Compact or Large gets the Medium size.
        var (width, height) = size switch
        {
            ModuleSize.Compact => CompactSize,
            ModuleSize.Large => LargeSize,
            _ => MediumSize,
        };
        _appWindow?.Resize(new SizeInt32(width, height));
    }

    private void PersistState()
    {
        // Positions at or left of -10000 are not saved, so such a coordinate is never restored.
        // Loading before saving keeps other modules' entries. Visible is always written as true.
        if (_appWindow is null || _appWindow.Position.X <= -10_000) return;
        var settings = _settingsStore.Load();
        settings.Modules["RaceControl"] = new ModuleState
        {
            Visible = true,
            X = _appWindow.Position.X,
            Y = _appWindow.Position.Y,
            Size = _size,
            Width = _appWindow.Size.Width,
            Height = _appWindow.Size.Height,
        };
        _settingsStore.Save(settings);
    }

    private void OnRightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
    {
        // A new flyout is built on each right-tap, so the check marks match the current _size.
        // Picking a size saves at once rather than waiting for the debounce.
        var flyout = new MenuFlyout();
        foreach (var (label, size) in new[] { ("Compact", ModuleSize.Compact), ("Medium", ModuleSize.Medium), ("Large", ModuleSize.Large) })
        {
            var item = new ToggleMenuFlyoutItem { Text = label, IsChecked = _size == size };
            item.Click += (_, _) => { ApplySize(size); PersistState(); };
            flyout.Items.Add(item);
        }
        flyout.Items.Add(new MenuFlyoutSeparator());
        var cockpit = new MenuFlyoutItem { Text = "Ouvrir le cockpit" };
        cockpit.Click += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        flyout.Items.Add(cockpit);
        var hide = new MenuFlyoutItem { Text = "Masquer ce module" };
        hide.Click += (_, _) => ModuleVisibilityRequested?.Invoke(this, false);
        flyout.Items.Add(hide);
        flyout.ShowAt(RootGrid);
    }

    private void OnFilterClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag }) return;
        // Any other tag, including the one on the All button, maps to null, which shows all types.
        _filter = tag switch
        {
            "Radio" => RaceControlFeedType.Radio,
            "Incident" => RaceControlFeedType.Incident,
            "Decision" => RaceControlFeedType.Decision,
            _ => null,
        };
        RefreshFilter();
        UpdateFilterButtons(sender as Button);
    }

    private void RefreshFilter()
    {
        // The visible list is rebuilt from scratch after every added event, session refresh or
        // filter change. The empty panel shows whenever nothing matches.
        _visibleItems.Clear();
        foreach (var item in _allItems.Where(item => _filter is null || item.Type == _filter)) _visibleItems.Add(item);
        EmptyPanel.Visibility = _visibleItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateFilterButtons(Button? selected)
    {
        var normal = new SolidColorBrush(ColorHelper.FromArgb(14, 255, 255, 255));
        var active = new SolidColorBrush(ColorHelper.FromArgb(34, 255, 255, 255));
        // The selected button gets the brighter brush, and a null selection leaves all buttons
        // normal.
        foreach (var button in new[] { AllFilter, RadioFilter, IncidentFilter, DecisionFilter })
            button.Background = ReferenceEquals(button, selected) ? active : normal;
    }

    private void OnDriverClicked(object sender, RoutedEventArgs e)
    {
        // The tag must be an int above zero, so driver number 0, which the radio title shows as
        // F1, cannot be selected.
        if (sender is Button { Tag: int driverNumber } && driverNumber > 0)
            _selectionCoordinator.Select(driverNumber, this);
    }

    private void OnRootSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Layout depends on root width. Below 470 the filter labels hide, below 430 toasts stop,
        // below 390 the compact template is used, below 370 the badge hides and below 270 the
        // settings button hides. At 520 or more the player column appears.
        var width = e.NewSize.Width;
        var compact = width < 390;
        AllFilterText.Visibility = RadioFilterText.Visibility =
            IncidentFilterText.Visibility = DecisionFilterText.Visibility =
            width < 470 ? Visibility.Collapsed : Visibility.Visible;
        ControlBadge.Visibility = width < 370 ? Visibility.Collapsed : Visibility.Visible;
        SettingsButton.Visibility = width < 270 ? Visibility.Collapsed : Visibility.Visible;
        // Toast width is width minus 36, kept between 170 and 270. For example, 400 gives 270 and
        // 200 gives 170.
        EventToast.MaxWidth = Math.Max(170, Math.Min(270, width - 36));
        _canShowToast = width >= 430;
        if (!_canShowToast) { _toastCts?.Cancel(); EventToast.Visibility = Visibility.Collapsed; }
        PlayerColumn.Width = new GridLength(width >= 520 ? 150 : 0);
        RadioPlayer.Visibility = width >= 520 ? Visibility.Visible : Visibility.Collapsed;
        // The item template is swapped only when the compact state flips, not on every resize.
        if (_compactLayout == compact) return;
        _compactLayout = compact;
        EventList.ItemTemplate = (DataTemplate)RootGrid.Resources[compact ? "CompactEventTemplate" : "FullEventTemplate"];
    }

    private void OnControlCenterClicked(object sender, RoutedEventArgs e)
    {
        ControlCenterRequested?.Invoke(this, EventArgs.Empty);
    }

    private void AnimateNewEvent()
    {
        try
        {
            // Slides the list from 7 px above its place down to zero over 280 ms. Any failure is
            // logged and the event is still shown.
            var visual = ElementCompositionPreview.GetElementVisual(EventList);
            var animation = visual.Compositor.CreateVector3KeyFrameAnimation();
            animation.InsertKeyFrame(0, new Vector3(0, -7, 0));
            animation.InsertKeyFrame(1, Vector3.Zero);
            animation.Duration = TimeSpan.FromMilliseconds(280);
            visual.StartAnimation("Translation", animation);
        }
        catch (Exception ex)
        {
            App.WriteDiagnostic("RaceControl.Animation", ex);
        }
    }
}
