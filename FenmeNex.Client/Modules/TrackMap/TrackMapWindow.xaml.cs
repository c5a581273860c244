/*
 * Shows a live track map in an always-on-top window. It loads the session, the driver list and a
 * track layout, then reads three gRPC server streams (positions, per-driver race status and
 * race-control flags) and runs a five-second metadata poll. All UI work is queued onto this
 * window's DispatcherQueue. Position samples go into each marker's Motion buffer, and a 16 ms
 * timer reads those buffers to move composition visuals and lay out labels without overlap. Driver
 * selection is shared with other windows through DriverSelectionCoordinator, and window bounds are
 * saved to AppSettingsStore after a debounce.
 */
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using FenmeNex.Client.Native;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Windowing;
using Windows.Foundation;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using PointCollection = Microsoft.UI.Xaml.Media.PointCollection;
using Visual = Microsoft.UI.Composition.Visual;
using Color = Windows.UI.Color;
using Windows.Graphics;
using Numerics = System.Numerics;

namespace FenmeNex.Client.Modules.TrackMap;

public sealed partial class TrackMapWindow : Window
{
    /// <summary>
    /// Dictionary key for the safety car marker. ApplySelection treats any negative driver number
    /// as the safety car, so it stays visible whatever driver is selected.
    /// </summary>
    private const int SafetyCarMarkerKey = -100;
    /// <summary>
    /// Label positions relative to the dot centre, which PlaceMarker tries in order. The first
    /// three put the 30-wide label 9 px to the right of the dot, and the last three put it 9 px to
    /// the left (-39 = -30 - 9). Each side has a vertically centred slot (-9 on an 18-tall label),
    /// one above (-29) and one below (+11).
    /// </summary>
    private static readonly (double X, double Y)[] LabelOffsets =
    [
        (9, -9), (9, -29), (9, 11), (-39, -9), (-39, -29), (-39, 11)
    ];
    /// <summary>
    /// Debounce timer for saving window bounds. ConfigureNativeWindow restarts it on every move or
    /// resize, so bounds are saved 450 ms after the last change.
    /// </summary>
    private DispatcherQueueTimer? _persistTimer;
    private AppWindow? _appWindow;
    private readonly SessionService.SessionServiceClient _sessionClient;
    private readonly TimingService.TimingServiceClient _timingClient;
    private readonly AppSettingsStore _settingsStore;
    private readonly DriverSelectionCoordinator _selectionCoordinator;
    private readonly TrackLayoutCache _trackLayoutCache;
    /// <summary>
    /// Drives RenderMotion about sixty times a second from construction until close. RenderMotion
    /// returns at once while no layout is loaded.
    /// </summary>
    private readonly DispatcherQueueTimer _motionTimer;
    /// <summary>
    /// Owns the token shared by every stream reader and the metadata poll. It is replaced on each
    /// StartStreamingAsync call and cancelled on close.
    /// </summary>
    private CancellationTokenSource? _streamCts;
    /// <summary>
    /// Null when no layout was returned or the layout failed IsValid. Drawing, rendering and
    /// position handling all return early while it is null.
    /// </summary>
    private TrackLayout? _trackLayout;
    /// <summary>
    /// Null means no driver is selected, so every active marker is shown.
    /// </summary>
    private int? _selectedDriverNumber;
    private static readonly (int Width, int Height) CompactSize = (280, 270);
    private static readonly (int Width, int Height) MediumSize = (360, 340);
    /// <summary>
    /// Also serves as the upper bound when ConfigureNativeWindow restores a saved custom size.
    /// </summary>
    private static readonly (int Width, int Height) LargeSize = (470, 430);
    private ModuleSize _size = ModuleSize.Medium;
    private readonly GlassBackdrop _glassBackdrop = new();
    /// <summary>
    /// Keyed by driver number, plus SafetyCarMarkerKey once a safety car update arrives.
    /// InitializeMap empties and rebuilds it.
    /// </summary>
    private readonly Dictionary<int, DriverMarker> _markers = [];
    /// <summary>
    /// Overwritten by every ApplyRaceState call. While false, ApplySelection hides all markers and
    /// ApplyPositions leaves the loading panel showing.
    /// </summary>
    private bool _hasActiveSession = true;
    public event EventHandler<bool>? ModuleVisibilityRequested;
    public event EventHandler? ControlCenterRequested;

    public TrackMapWindow(
        SessionService.SessionServiceClient sessionClient,
        TimingService.TimingServiceClient timingClient,
        AppSettingsStore settingsStore,
        DriverSelectionCoordinator selectionCoordinator,
        TrackLayoutCache trackLayoutCache)
    {
        InitializeComponent();
        WindowBrand.Apply(this);
        _sessionClient = sessionClient;
        _timingClient = timingClient;
        _settingsStore = settingsStore;
        _selectionCoordinator = selectionCoordinator;
        _trackLayoutCache = trackLayoutCache;
        // Reads the current shared selection before subscribing, so a window opened later starts
        // with the same driver selected.
        _selectedDriverNumber = selectionCoordinator.SelectedDriverNumber;
        _selectionCoordinator.SelectionChanged += OnSharedSelectionChanged;
        // The timer is created on this window's dispatcher queue, so ticks run on the UI thread
        // and can touch elements directly.
        _motionTimer = DispatcherQueue.CreateTimer();
        _motionTimer.Interval = TimeSpan.FromMilliseconds(16);
        _motionTimer.IsRepeating = true;
        _motionTimer.Tick += (_, _) => RenderMotion();
        _motionTimer.Start();
        _glassBackdrop.SetDarkness(0.045);
        SystemBackdrop = _glassBackdrop;
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarDragRegion);
        ConfigureNativeWindow();
        RootGrid.RightTapped += OnRightTapped;
        // Stops both timers and cancels the streams. It also unsubscribes, so the coordinator's
        // event no longer holds a delegate that references this window.
        Closed += (_, _) =>
        {
            _motionTimer.Stop();
            _persistTimer?.Stop();
            _streamCts?.Cancel();
            _selectionCoordinator.SelectionChanged -= OnSharedSelectionChanged;
        };
    }

    /// <summary>
    /// Discards the task; StartStreamingAsync catches RPC and cancellation failures itself.
    /// </summary>
    public void StartStreaming() => _ = StartStreamingAsync();

    private async Task StartStreamingAsync()
    {
        // Cancelling the previous source first ends any readers from an earlier call, so a second
        // StartStreaming restarts the streams instead of running two sets.
        _streamCts?.Cancel();
        _streamCts = new();
        var token = _streamCts.Token;
        try
        {
            var session = await _sessionClient.GetSessionInfoAsync(new(), cancellationToken: token);
            var drivers = await _sessionClient.GetDriversAsync(new(), cancellationToken: token);
            // The cache key is the session id and circuit name joined by a colon.
            // RefreshSessionMetadataAsync builds the same key to detect a session change.
            var layout = await _trackLayoutCache.GetAsync(session.SessionId + ":" + session.CircuitName, token);
            // Awaits the UI-thread rebuild so the markers exist before stream updates are queued.
            // TryResolveMarker drops positions for driver numbers it cannot find.
            await RunOnUiAsync(() => InitializeMap(session, drivers, layout));
            // The three calls are disposed when this method exits, either after all readers end or
            // after an exception propagates.
            using var positionCall = _timingClient.StreamPositions(new(), cancellationToken: token);
            using var timingCall = _timingClient.StreamTiming(new(), cancellationToken: token);
            using var raceControlCall = _timingClient.StreamRaceControl(new(), cancellationToken: token);
            // Runs on the same token but is not awaited, so its completion does not end the
            // streams.
            _ = RefreshSessionMetadataAsync(session, drivers.Drivers.Count, token);
            // Task.WhenAll completes only after all three readers have ended. A fault in one
            // reader is rethrown here once the other two have also finished.
            await Task.WhenAll(
                ReadPositionStreamAsync(positionCall, drivers.Drivers.Count, token),
                ReadRaceStatusStreamAsync(timingCall, token),
                ReadRaceControlStreamAsync(raceControlCall, token));
        }
        catch (RpcException) when (token.IsCancellationRequested) { }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (RpcException)
        {
            // Cancelling the shared token also stops the metadata poll. The unavailable text then
            // stays until StartStreaming is called again.
            _streamCts.Cancel();
            DispatcherQueue.TryEnqueue(() => ShowUnavailable("FLUX INDISPONIBLE"));
        }
    }

    private async Task ReadPositionStreamAsync(
        AsyncServerStreamingCall<PositionUpdate> call,
        int expectedCount,
        CancellationToken token)
    {
        // Wraps each update in a one-element list for ApplyPositions and queues it to the UI
        // thread, where all marker state is touched. If the enqueue fails, that update is lost.
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
            DispatcherQueue.TryEnqueue(() => ApplyPositions([update]));
    }

    private void InitializeMap(
        SessionInfo session,
        DriverList drivers,
        TrackLayout? layout)
    {
        // Old elements must be removed from the canvas before the dictionary is cleared, or they
        // would stay drawn with nothing left to move them.
        foreach (var marker in _markers.Values)
        {
            MapCanvas.Children.Remove(marker.DotElement);
            MapCanvas.Children.Remove(marker.LabelElement);
        }
        _markers.Clear();
        // A layout that fails validation is treated as absent. That shows the unavailable text and
        // stops every drawing step.
        _trackLayout = IsValid(layout!) ? layout : null;
        foreach (var driver in drivers.Drivers) CreateMarker(driver);
        LoadingPanel.Visibility = _trackLayout is null ? Visibility.Visible : Visibility.Collapsed;
        LoadingText.Text = _trackLayout is null ? "TRACÉ INDISPONIBLE" : "POSITIONS…";
        // Order matters here. Draw the track first, then drop a selection whose driver is missing
        // from the new list, then apply the race state, which may hide everything again.
        RedrawTrackAndMarkers();
        ApplySelection(save: false);
        ApplyRaceState(RaceStateVisual.From(session.Status));
    }

    /// <summary>
    /// Every five seconds it re-reads the session. It reloads drivers and layout only when the key
    /// changed, the last driver list was empty, or no valid layout is loaded. For example, the same
    /// key with 20 drivers and a layout skips the reload. Timeout and Unavailable errors are
    /// ignored until the next tick. Cancellation ends the loop through the
    /// OperationCanceledException thrown by WaitForNextTickAsync.
    /// </summary>
    private async Task RefreshSessionMetadataAsync(
        SessionInfo initial,
        int initialCount,
        CancellationToken token)
    {
        var key = initial.SessionId + ":" + initial.CircuitName;
        var driverCount = initialCount;
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));
        while (await timer.WaitForNextTickAsync(token))
        {
            try
            {
                var session = await _sessionClient.GetSessionInfoAsync(new(), cancellationToken: token);
                var nextKey = session.SessionId + ":" + session.CircuitName;
                if (key == nextKey && driverCount > 0 && _trackLayout is not null) continue;
                var drivers = await _sessionClient.GetDriversAsync(new(), cancellationToken: token);
                var layout = await _trackLayoutCache.GetAsync(nextKey, token);
                await RunOnUiAsync(() => InitializeMap(session, drivers, layout));
                // The key and count are updated only after the rebuild succeeds, so an earlier
                // failure retries the reload on the next tick.
                key = nextKey;
                driverCount = drivers.Drivers.Count;
            }
            catch (RpcException exception) when (
                exception.StatusCode is StatusCode.DeadlineExceeded or StatusCode.Unavailable)
            {
            }
        }
    }

    private async Task ReadRaceControlStreamAsync(
        AsyncServerStreamingCall<RaceControlMessage> call,
        CancellationToken token)
    {
        await foreach (var message in call.ResponseStream.ReadAllAsync(token))
        {
            // The flag is mapped off the UI thread; only applying the resulting visual is queued.
            var state = RaceStateVisual.From(message.Flag);
            DispatcherQueue.TryEnqueue(() => ApplyRaceState(state));
        }
    }

    private void ApplyRaceState(RaceStateVisual state)
    {
        _hasActiveSession = state.HasActiveSession;
        var brush = new SolidColorBrush(state.Color);
        RaceStateDot.Fill = brush;
        RaceStateText.Text = state.Label;
        RaceStateBadge.BorderBrush = brush;
        // The badge is shown only for alert states while a session is active.
        RaceStateBadge.Visibility = state.IsAlert && state.HasActiveSession
            ? Visibility.Visible : Visibility.Collapsed;
        // The track glow takes the state's colour, with alpha 65 for alerts and 32 otherwise.
        TrackGlow.Stroke = new SolidColorBrush(Color.FromArgb(
            state.IsAlert ? (byte)65 : (byte)32, state.Color.R, state.Color.G, state.Color.B));
        // With no active session, markers are hidden and HasPosition is reset. The next position
        // then clears the Motion buffer in ApplyPositions instead of adding to stale samples.
        if (!state.HasActiveSession)
        {
            foreach (var marker in _markers.Values)
            {
                marker.DotElement.Visibility = Visibility.Collapsed;
                marker.LabelElement.Visibility = Visibility.Collapsed;
                marker.HasPosition = false;
            }
            TrackOuter.Visibility = TrackInner.Visibility = TrackGlow.Visibility = Visibility.Collapsed;
            FinishLineGlow.Visibility = FinishLine.Visibility = Visibility.Collapsed;
            LoadingRing.IsActive = false;
            LoadingRing.Visibility = Visibility.Collapsed;
            LoadingText.Text = state.Label;
            LoadingPanel.Visibility = Visibility.Visible;
            return;
        }
        // The track and a spinning "POSITIONS…" panel come back until the next position update
        // collapses the panel. The finish line returns through RedrawTrackAndMarkers when a layout
        // is loaded.
        TrackOuter.Visibility = TrackInner.Visibility = TrackGlow.Visibility = Visibility.Visible;
        LoadingRing.Visibility = Visibility.Visible;
        LoadingRing.IsActive = true;
        LoadingText.Text = "POSITIONS…";
        RedrawTrackAndMarkers();
        ApplySelection(save: false);
    }

    private async Task ReadRaceStatusStreamAsync(
        AsyncServerStreamingCall<TimingUpdate> call,
        CancellationToken token)
    {
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
        {
            // Only Retired, Dsq and Dns count as out; any other status brings the driver back in.
            var isOut = update.RaceStatus is DriverRaceStatus.Retired or
                DriverRaceStatus.Dsq or DriverRaceStatus.Dns;
            DispatcherQueue.TryEnqueue(() => ApplyRaceStatus(update.DriverNumber, isOut));
        }
    }

    private void ApplyRaceStatus(int driverNumber, bool isOut)
    {
        // Ignores unknown drivers and updates that do not change the out state.
        if (!_markers.TryGetValue(driverNumber, out var marker) || marker.IsOut == isOut) return;
        marker.IsOut = isOut;
        if (isOut && _selectedDriverNumber == driverNumber)
        {
            // Candidates exclude the safety car (negative number) and every driver already out.
            _selectionCoordinator.ReplaceRetiredDriver(driverNumber,
                _markers.Values.Where(item => item.Driver.DriverNumber > 0 && !item.IsOut)
                    .Select(item => item.Driver.DriverNumber), this);
            return;
        }
        // Re-evaluates visibility so a driver who is now out is hidden, or a returning one is
        // shown.
        ApplySelection(save: false);
    }

    private void RenderMotion()
    {
        if (_trackLayout is null) return;
        // One timestamp serves every marker, so all markers are sampled at the same instant.
        var timestamp = Stopwatch.GetTimestamp();
        // Rebuilt each frame, so label placement is greedy in dictionary order. Markers enumerated
        // earlier keep their preferred slot.
        var occupiedLabels = new List<Rect>(_markers.Count);
        foreach (var marker in _markers.Values)
        {
            if (!marker.HasPosition) continue;
            AdvanceMarker(marker, timestamp);
            // Hidden or out markers still advance their motion, but they reserve no label space.
            if (marker.IsOut || marker.DotElement.Visibility != Visibility.Visible) continue;
            PlaceMarker(marker, occupiedLabels);
        }
    }

    private static void AdvanceMarker(DriverMarker marker, long now)
    {
        // Stopwatch ticks are converted to seconds, the same clock ApplyPositions passes to
        // Motion.Add.
        if (!marker.HasPosition) return;
        (marker.CurrentX, marker.CurrentY) = marker.Motion.Read(now / (double)Stopwatch.Frequency);
    }

    private void PlaceMarker(DriverMarker marker, List<Rect> occupiedLabels)
    {
        var point = ToCanvasPoint(marker.CurrentX, marker.CurrentY);
        // Subtracts 11, half of the 22 px wrapper, so the dot is centred on the point. Elements
        // stay at Canvas 0,0 and move only through their composition Visual offsets.
        marker.DotVisual.Offset = new Numerics.Vector3((float)(point.X - 11),
            (float)(point.Y - 11), 0);
        var rect = default(Rect);
        // Each candidate is clamped so the 30x18 label stays inside the canvas with a 1 px margin.
        // The first free candidate wins. If all six overlap, the last one tried, (-39, 11), is
        // used anyway. Example: a dot at (100, 50) tries (109, 41) first, then (109, 21).
        foreach (var (offsetX, offsetY) in LabelOffsets)
        {
            var x = Math.Clamp(point.X + offsetX, 1,
                Math.Max(1, MapCanvas.ActualWidth - 31));
            var y = Math.Clamp(point.Y + offsetY, 1,
                Math.Max(1, MapCanvas.ActualHeight - 19));
            var candidate = new Rect(x, y, 30, 18);
            rect = candidate;
            if (occupiedLabels.All(other => !Overlaps(candidate, other))) break;
        }
        occupiedLabels.Add(rect);
        marker.LabelVisual.Offset = new Numerics.Vector3((float)rect.X, (float)rect.Y, 0);
    }

    /// <summary>
    /// Includes a 2 px gap, so rectangles closer than 2 px to each other also count as overlapping.
    /// </summary>
    private static bool Overlaps(Rect first, Rect second) =>
        first.Left < second.Right + 2 && first.Right + 2 > second.Left &&
        first.Top < second.Bottom + 2 && first.Bottom + 2 > second.Top;

    private void OnMapSizeChanged(object sender, SizeChangedEventArgs e)
    {
        RedrawTrackAndMarkers();
    }

    private void RedrawTrackAndMarkers()
    {
        // Returns until both a layout and a measured canvas exist; ActualWidth is 0 before the
        // first layout pass.
        if (_trackLayout is null || MapCanvas.ActualWidth <= 0 || MapCanvas.ActualHeight <= 0) return;
        var points = new PointCollection();
        foreach (var point in _trackLayout.Centerline)
            points.Add(ToCanvasPoint(point.X, point.Y));
        // The same canvas points feed all three polylines. TrackGlow takes the new collection, and
        // the outer and inner lines are refilled in place.
        TrackGlow.Points = points;
        TrackOuter.Points.Clear();
        TrackInner.Points.Clear();
        foreach (var point in points)
        {
            TrackOuter.Points.Add(point);
            TrackInner.Points.Add(point);
        }
        DrawStartFinish(points);
        // Repositions markers at once under the new scale instead of waiting for the next tick.
        RenderMotion();
    }

    private void DrawStartFinish(PointCollection canvasPoints)
    {
        var finish = _trackLayout?.StartFinish;
        // At least three points are needed so the previous and next neighbours of the nearest
        // point are distinct.
        if (finish is null || canvasPoints.Count < 3)
        {
            FinishLine.Visibility = FinishLineGlow.Visibility = Visibility.Collapsed;
            return;
        }
        var nearestIndex = 0;
        var nearestDistance = double.MaxValue;
        // Searches in world coordinates with squared distances; comparing does not need the square
        // root.
        for (var index = 0; index < _trackLayout!.Centerline.Count; index++)
        {
            var source = _trackLayout.Centerline[index];
            var dx = source.X - finish.X;
            var dy = source.Y - finish.Y;
            var distance = dx * dx + dy * dy;
            if (distance >= nearestDistance) continue;
            nearestDistance = distance;
            nearestIndex = index;
        }

        var center = ToCanvasPoint(finish.X, finish.Y);
        // Wraps around, treating the centreline as a closed loop. For example, with 100 points,
        // index 0 takes point 99 as its previous neighbour.
        var previous = canvasPoints[(nearestIndex - 1 + canvasPoints.Count) % canvasPoints.Count];
        var next = canvasPoints[(nearestIndex + 1) % canvasPoints.Count];
        var tangentX = next.X - previous.X;
        var tangentY = next.Y - previous.Y;
        // The 0.001 floor avoids dividing by zero when both neighbours map to the same canvas
        // point.
        var magnitude = Math.Max(0.001, Math.Sqrt(tangentX * tangentX + tangentY * tangentY));
        // Rotates the tangent a quarter turn. Neighbours at (10,0) and (30,0) give tangent (20,0),
        // magnitude 20 and normal (0,1), so the line is drawn vertically across the track.
        var normalX = -tangentY / magnitude;
        var normalY = tangentX / magnitude;
        var extentX = normalX * TrackGeometry.StartFinishHalfWidthMeters *
            TrackGeometry.UnknownCurveMarginFactor;
        var extentY = normalY * TrackGeometry.StartFinishHalfWidthMeters *
            TrackGeometry.UnknownCurveMarginFactor;
        SetFinishLine(FinishLineGlow, center, extentX, extentY);
        SetFinishLine(FinishLine, center, extentX, extentY);
        FinishLine.Visibility = FinishLineGlow.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// The line runs from center - (dx,dy) to center + (dx,dy), so the extents are half-lengths.
    /// </summary>
    private static void SetFinishLine(Line line, Point center, double dx, double dy)
    {
        line.X1 = center.X - dx; line.Y1 = center.Y - dy;
        line.X2 = center.X + dx; line.Y2 = center.Y + dy;
    }

    /// <summary>
    /// Fits the layout bounds into the canvas minus 18 px on each side with one uniform scale,
    /// centres the result, and flips y because canvas y grows downward. Example: bounds 1000x500 on
    /// a 336x236 canvas give scale min(0.3, 0.4) = 0.3, left 18 and top 43. World point (1000, 0)
    /// then maps to (318, 193).
    /// </summary>
    private Point ToCanvasPoint(float x, float y)
    {
        var layout = _trackLayout!;
        // Clamping first pins out-of-bounds positions to the map edge.
        x = Math.Clamp(x, layout.MinX, layout.MaxX);
        y = Math.Clamp(y, layout.MinY, layout.MaxY);
        var worldWidth = Math.Max(1e-4, layout.MaxX - layout.MinX);
        var worldHeight = Math.Max(1e-4, layout.MaxY - layout.MinY);
        var availableWidth = Math.Max(1d, MapCanvas.ActualWidth - 36);
        var availableHeight = Math.Max(1d, MapCanvas.ActualHeight - 36);
        var scale = Math.Min(availableWidth / worldWidth, availableHeight / worldHeight);
        var left = (MapCanvas.ActualWidth - worldWidth * scale) / 2;
        var top = (MapCanvas.ActualHeight - worldHeight * scale) / 2;
        return new(left + (x - layout.MinX) * scale, top + (layout.MaxY - y) * scale);
    }

    private static bool IsValid(TrackLayout layout)
    {
        var count = layout.Centerline.Count;
        // Accepts 2 to 20000 points, finite bounds with a positive width and height, and finite
        // points. Points are not required to lie inside the bounds, because ToCanvasPoint clamps
        // them.
        return count >= 2 &&
            count <= 20000 &&
            float.IsFinite(layout.MinX) && float.IsFinite(layout.MinY) &&
            float.IsFinite(layout.MaxX) && float.IsFinite(layout.MaxY) &&
            layout.MaxX > layout.MinX && layout.MaxY > layout.MinY &&
            layout.Centerline.All(point =>
                float.IsFinite(point.X) && float.IsFinite(point.Y));
    }

    private void OnDriverMarkerTapped(object sender, TappedRoutedEventArgs e)
    {
        // The driver number comes from the Tag set in CreateMarker.
        if (sender is not FrameworkElement { Tag: int driverNumber }) return;
        // Tapping the already-selected driver clears the selection.
        _selectionCoordinator.Select(
            _selectedDriverNumber == driverNumber ? null : driverNumber, this);
    }

    private void OnResetSelection(object sender, RoutedEventArgs e) =>
        _selectionCoordinator.Select(null, this);

    private void OnSharedSelectionChanged(object? sender, DriverSelectionChangedEventArgs e)
    {
        // A change this window made is applied at once, since its callers already run on the UI
        // thread. Changes from elsewhere are queued to this window's dispatcher, whatever thread
        // raised them.
        if (ReferenceEquals(e.Source, this))
        {
            _selectedDriverNumber = e.DriverNumber;
            ApplySelection(save: false);
            return;
        }
        DispatcherQueue.TryEnqueue(() =>
        {
            _selectedDriverNumber = e.DriverNumber;
            ApplySelection(save: false);
        });
    }

    private void ApplySelection(bool save)
    {
        DriverMarker? selected =
            _selectedDriverNumber is { } number &&
            _markers.TryGetValue(number, out var marker) ? marker : null;
        // A selection whose driver has no marker is cleared locally only; the coordinator is not
        // told.
        if (selected is null) _selectedDriverNumber = null;
        foreach (var item in _markers.Values)
        {
            var isSafetyCar = item.Driver.DriverNumber < 0;
            // A marker is visible only when the session is active, the driver is not out and the
            // position is active. It must also be the safety car, the selected driver, or any
            // driver when nothing is selected.
            var visibility = _hasActiveSession && !item.IsOut && item.IsPositionActive &&
                (isSafetyCar || selected is null || ReferenceEquals(item, selected))
                ? Visibility.Visible : Visibility.Collapsed;
            item.DotElement.Visibility = visibility;
            item.LabelElement.Visibility = visibility;
        }
        ResetSelectionButton.Visibility = selected is null
            ? Visibility.Collapsed : Visibility.Visible;
    }

    private static Color ParseColor(string hex) =>
        hex.Length == 6 && uint.TryParse(hex, NumberStyles.HexNumber, null, out var value)
            ? ColorHelper.FromArgb(255, (byte)(value >> 16), (byte)(value >> 8), (byte)value)
            : ColorHelper.FromArgb(255, 128, 128, 128);

    private void CreateMarker(Driver driver)
    {
        var brush = new SolidColorBrush(ParseColor(driver.TeamColorHex));
        // The transparent 22x22 grid around the 13 px dot enlarges the tap target. Its size
        // matches the 11 px centring offset in PlaceMarker.
        var wrapper = new Grid { Width = 22, Height = 22,
            Background = new SolidColorBrush(Colors.Transparent), Tag = driver.DriverNumber };
        wrapper.Children.Add(new Ellipse { Width = 13, Height = 13, Fill = brush,
            Stroke = new SolidColorBrush(ColorHelper.FromArgb(225, 255, 255, 255)), StrokeThickness = 1.5 });

        // The 30x18 size must match the rectangle PlaceMarker reserves for labels.
        var label = new Border { Width = 30, Height = 18, CornerRadius = new(4),
            Padding = new(2, 0, 2, 0), Tag = driver.DriverNumber,
            Background = new SolidColorBrush(ColorHelper.FromArgb(210, 7, 10, 15)),
            BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(38, 255, 255, 255)),
            BorderThickness = new(1), Child = new TextBlock
            {
                Text = driver.Code, Foreground = new SolidColorBrush(Colors.White), FontSize = 9,
                FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            } };
        ToolTipService.SetToolTip(wrapper, $"{driver.FullName} • {driver.TeamName}");
        ToolTipService.SetToolTip(label, $"{driver.FullName} • {driver.TeamName}");
        wrapper.Tapped += OnDriverMarkerTapped;
        label.Tapped += OnDriverMarkerTapped;
        MapCanvas.Children.Add(wrapper); MapCanvas.Children.Add(label);
        // The dot is drawn above its label.
        Canvas.SetZIndex(wrapper, 11); Canvas.SetZIndex(label, 10);
        Canvas.SetLeft(wrapper, 0); Canvas.SetTop(wrapper, 0);
        Canvas.SetLeft(label, 0); Canvas.SetTop(label, 0);
        _markers[driver.DriverNumber] = new(driver, wrapper, label,
            ElementCompositionPreview.GetElementVisual(wrapper),
            ElementCompositionPreview.GetElementVisual(label));
    }

    private void ApplyPositions(IReadOnlyList<PositionUpdate> positions)
    {
        // Positions are ignored until a valid layout exists, because ToCanvasPoint depends on it.
        if (_trackLayout is null) return;
        var timestampTicks = Stopwatch.GetTimestamp();
        foreach (var update in positions)
        {
            if (!TryResolveMarker(update, out var marker)) continue;
            if (!float.IsFinite(update.X) || !float.IsFinite(update.Y)) continue;
            // The first sample after a gap clears the buffer, so samples from before the gap are
            // not mixed with new ones.
            if (!marker.HasPosition)
            {
                marker.Motion.Clear();
                marker.HasPosition = true;
            }
            // Stores the server timestamp together with local arrival time in seconds.
            marker.Motion.Add(update.X, update.Y, update.TimestampMs,
                timestampTicks / (double)Stopwatch.Frequency);
            // Advances at once so CurrentX/CurrentY reflect the newest sample before the next
            // tick.
            AdvanceMarker(marker, timestampTicks);
        }
        // The first accepted batch hides the loading panel, unless the session is inactive.
        if (_hasActiveSession) LoadingPanel.Visibility = Visibility.Collapsed;
    }

    private bool TryResolveMarker(PositionUpdate update, out DriverMarker marker)
    {
        // The safety car is recognised by vehicle type, not by driver number. An inactive update
        // hides it and is rejected.
        if (update.VehicleType == TrackVehicleType.SafetyCar)
        {
            marker = EnsureSafetyCarMarker();
            if (update.IsActive)
            {
                marker.IsOut = false;
                marker.DotElement.Visibility = Visibility.Visible;
                marker.LabelElement.Visibility = Visibility.Visible;
                return true;
            }
            marker.IsOut = true;
            marker.HasPosition = false;
            marker.DotElement.Visibility = Visibility.Collapsed;
            marker.LabelElement.Visibility = Visibility.Collapsed;
            return false;
        }

        if (_markers.TryGetValue(update.DriverNumber, out marker!))
        {
            // Every update for a known driver records IsPositionActive and re-runs ApplySelection,
            // so visibility follows the stream. An inactive update also drops the motion history.
            marker.IsPositionActive = update.IsActive;
            ApplySelection(save: false);
            if (!update.IsActive) { marker.Motion.Clear(); marker.HasPosition = false; }
            return update.IsActive && !marker.IsOut;
        }
        // Unknown driver numbers are dropped.
        marker = null!;
        return false;
    }

    private DriverMarker EnsureSafetyCarMarker()
    {
        // Created once per map. InitializeMap clears the dictionary, so the next safety car update
        // recreates it.
        if (_markers.TryGetValue(SafetyCarMarkerKey, out var marker)) return marker;
        CreateMarker(new Driver
        {
            DriverNumber = SafetyCarMarkerKey,
            Code = "SC",
            FullName = "Safety Car",
            TeamName = "Direction de course",
            TeamColorHex = "FFD60A"
        });
        marker = _markers[SafetyCarMarkerKey];
        // Starts hidden and out until an active update arrives. Its tap handlers are removed, so
        // it cannot be selected.
        marker.IsOut = true;
        marker.DotElement.Tapped -= OnDriverMarkerTapped;
        marker.LabelElement.Tapped -= OnDriverMarkerTapped;
        marker.DotElement.Visibility = Visibility.Collapsed;
        marker.LabelElement.Visibility = Visibility.Collapsed;
        return marker;
    }

    private void ConfigureNativeWindow()
    {
        var hwnd = Native.Win32Window.GetHwnd(this);
        var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hwnd);
        _appWindow = AppWindow.GetFromWindowId(windowId);
        _appWindow.TitleBar.ButtonBackgroundColor = Colors.Transparent;
        _appWindow.TitleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
        _appWindow.TitleBar.ButtonForegroundColor = Colors.White;
        _appWindow.TitleBar.ButtonInactiveForegroundColor = ColorHelper.FromArgb(150, 255, 255, 255);
        if (_appWindow.Presenter is OverlappedPresenter presenter)
        {
            // Always on top, resizable and minimizable, but not maximizable.
            presenter.IsAlwaysOnTop = true;
            presenter.IsResizable = true;
            presenter.IsMaximizable = false;
            presenter.IsMinimizable = true;
        }
        Native.Win32Window.EnableDwmCornerRounding(hwnd);
        _persistTimer = DispatcherQueue.CreateTimer();
        _persistTimer.Interval = TimeSpan.FromMilliseconds(450);
        _persistTimer.IsRepeating = false;
        _persistTimer.Tick += (_, _) => PersistState();
        var state = _settingsStore.Load().Modules.GetValueOrDefault("TrackMap") ?? new();
        _size = state.Size;
        // A saved size in the 450-470 by 470-490 range is treated as an old default and replaced
        // by the preset. Other saved sizes of at least 260x240 are restored, capped at LargeSize.
        // For example, 465x480 gives the preset, 300x300 stays, and 600x500 becomes 470x430.
        var legacyDefault = state.Width is >= 450 and <= 470 && state.Height is >= 470 and <= 490;
        if (state.Width >= 260 && state.Height >= 240 && !legacyDefault)
            _appWindow.Resize(new(
                (int)Math.Min(state.Width, LargeSize.Width), (int)Math.Min(state.Height, LargeSize.Height)));
        else ApplySize(state.Size);
        _appWindow.Move(GetVisiblePosition(state));
        // Only position or size changes restart the debounce.
        _appWindow.Changed += (_, args) =>
        {
            if (!args.DidPositionChange && !args.DidSizeChange) return;
            _persistTimer.Stop();
            _persistTimer.Start();
        };
    }

    public void BringToFront()
    {
        if (_appWindow?.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } presenter)
            presenter.Restore();
        Activate();
    }

    private PointInt32 GetVisiblePosition(ModuleState state)
    {
        // Defaults to (480, 80) before the AppWindow exists.
        if (_appWindow is null) return new(480, 80);
        var width = _appWindow.Size.Width;
        var height = _appWindow.Size.Height;
        var x = SafeCoordinate(state.X, 480);
        var y = SafeCoordinate(state.Y, 80);
        // Looks up the display nearest the window's centre at the saved position.
        var area = DisplayArea.GetFromPoint(new(x + width / 2, y + height / 2),
            DisplayAreaFallback.Nearest).WorkArea;
        // Coordinates at or below -10000 are treated as off-screen and move the window 24 px
        // inside the work area. PersistState refuses to save such positions.
        if (state.X <= -10000 || state.Y <= -10000)
            return new(area.X + 24, area.Y + 24);
        var maxX = area.X + area.Width - width;
        var maxY = area.Y + area.Height - height;
        // Keeps the whole window inside the work area, or pins it to the left or top edge when the
        // window is larger. Example: a 1920-wide area at x 0 and a 360-wide window give maxX 1560,
        // so a saved x of 1800 becomes 1560.
        return new(Math.Clamp(x, area.X, Math.Max(area.X, maxX)),
                   Math.Clamp(y, area.Y, Math.Max(area.Y, maxY)));
    }

    private static int SafeCoordinate(double value, int fallback)
    {
        // NaN and infinities fall back. Other values are clamped inside the int range before the
        // cast, so a huge value cannot overflow.
        if (!double.IsFinite(value)) return fallback;
        return (int)Math.Clamp(value, int.MinValue + 1, int.MaxValue - 1);
    }

    private void ApplySize(ModuleSize size)
    {
        // Records the size even when no AppWindow exists yet.
        _size = size;
        var (width, height) = size switch
        {
            ModuleSize.Compact => CompactSize,
            ModuleSize.Large => LargeSize,
            _ => MediumSize
        };
        if (_appWindow is null) return;
        var display = DisplayArea.GetFromWindowId(_appWindow.Id, DisplayAreaFallback.Primary);
        // Each dimension is capped at the work area minus 24, but never below 260x240. For
        // example, a 400-high work area turns the Large height of 430 into 376.
        width = Math.Min(width, Math.Max(260, display.WorkArea.Width - 24));
        height = Math.Min(height, Math.Max(240, display.WorkArea.Height - 24));
        _appWindow.Resize(new(width, height));
    }

    private void PersistState()
    {
        // Skips saving while there is no window or it sits at an off-screen coordinate.
        if (_appWindow is null || _appWindow.Position.X <= -10000 || _appWindow.Position.Y <= -10000) return;
        // Reloads the settings so other modules' entries are kept, then overwrites only the
        // TrackMap entry.
        var settings = _settingsStore.Load();
        settings.Modules["TrackMap"] = new() {
            Visible = true,
            X = _appWindow.Position.X,
            Y = _appWindow.Position.Y,
            Size = _size,
            Width = _appWindow.Size.Width,
            Height = _appWindow.Size.Height
        };
        _settingsStore.Save(settings);
    }

    private void OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // The menu is rebuilt on every right-tap, so its checked items reflect the current size
        // and darkness.
        var menu = new MenuFlyout();
        AddSizeItems(menu);
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(CreateGlassMenu());
        menu.Items.Add(new MenuFlyoutSeparator());
        var controlCenter = new MenuFlyoutItem { Text = "Ouvrir le cockpit" };
        controlCenter.Click += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        menu.Items.Add(controlCenter);
        var hide = new MenuFlyoutItem { Text = "Masquer ce module" };
        hide.Click += (_, _) => ModuleVisibilityRequested?.Invoke(this, false);
        menu.Items.Add(hide);
        menu.ShowAt(RootGrid);
    }

    private void AddSizeItems(MenuFlyout menu)
    {
        foreach (var (label, size) in new[] {
            ("Compact", ModuleSize.Compact),
            ("Medium", ModuleSize.Medium),
            ("Large", ModuleSize.Large)})
        {
            var item = new ToggleMenuFlyoutItem { Text = label, IsChecked = _size == size };
            // Saves immediately, bypassing the debounce timer.
            item.Click += (_, _) => { ApplySize(size); PersistState(); };
            menu.Items.Add(item);
        }
    }

    private MenuFlyoutSubItem CreateGlassMenu()
    {
        var root = new MenuFlyoutSubItem { Text = "Transparence du verre" };
        foreach (var (label, darkness) in new[] {
            ("Très transparent", 0.03),
            ("Équilibré", 0.08),
            ("Plus sombre", 0.18)})
        {
            // An item is checked when its darkness is within 0.01 of the current value. The 0.045
            // set in the constructor matches none of the three items.
            var item = new ToggleMenuFlyoutItem { Text = label,
                IsChecked = Math.Abs(_glassBackdrop.Darkness - darkness) < 0.01 };
            item.Click += (_, _) => _glassBackdrop.SetDarkness(darkness);
            root.Items.Add(item);
        }
        return root;
    }

    private Task RunOnUiAsync(Action action)
    {
        // Lets background code await an action on the UI thread and receive its exception.
        // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
        // SetResult on the UI thread.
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
            completion.SetCanceled();
        return completion.Task;
    }

    private void ShowUnavailable(string message)
    {
        LoadingText.Text = message;
        LoadingPanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Raises the same event as the menu's cockpit item.
    /// </summary>
    private void OnControlCenterClicked(object sender, RoutedEventArgs e) =>
        ControlCenterRequested?.Invoke(this, EventArgs.Empty);
}
