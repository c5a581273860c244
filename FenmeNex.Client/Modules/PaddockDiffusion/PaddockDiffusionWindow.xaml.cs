/*
 * Runs a live-stream window built from several parts: a video player gated by admission, a
 * moderated chat, a predictions tab and, for accounts allowed the extra modules, pit-stop,
 * race-control, telemetry and track-map panels fed by gRPC streams. Nothing loads until the window
 * is first activated. From then on, each access-state push decides whether the window closes,
 * joins the admission queue or loads the WebView2 player. Background reads hand their results to
 * the UI thread through EnqueueAsync or DispatcherQueue.TryEnqueue, so the shared collections and
 * the canvas are changed there. Two cancellation sources bound the work: _lifetime ends with the
 * window, and _vipDataLifetime ends when extra-module access is revoked, which also wipes all
 * session data.
 */
using FenmeNex.Contracts.Paddock;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;
using FenmeNex.Client.Controls;
using FenmeNex.Client.Core.Timing;
using FenmeNex.Client.Modules.PitStops;
using FenmeNex.Client.Modules.RaceControl;
using FenmeNex.Client.Modules.TrackMap;
using FenmeNex.Client.Services;
using FenmeNex.Client.Native;
using Grpc.Core;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Text.Json;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Streams;
using Windows.System;
using WinRT.Interop;
using Color = Windows.UI.Color;

namespace FenmeNex.Client.Modules.PaddockDiffusion;

public sealed partial class PaddockDiffusionWindow : Window
{
    /// <summary>
    /// Chat rows in display order, oldest first. AddOrReplaceMessage keeps them sorted by creation
    /// time and drops rows from the front once there are more than 200.
    /// </summary>
    private readonly ObservableCollection<PaddockChatItem> _chat = [];
    /// <summary>
    /// The most recent pit stops, newest at index 0. WatchPitStopsAsync trims the list to eight
    /// entries.
    /// </summary>
    private readonly ObservableCollection<PitStopRecordViewModel> _pitStops = [];
    /// <summary>
    /// The filtered view bound to the race-control list. RefreshRaceControlFilter brings it in line
    /// with _allRaceControl by moving, inserting and trimming items, so the list is never reset.
    /// </summary>
    private readonly ObservableCollection<RaceControlItemViewModel> _raceControl = [];
    /// <summary>
    /// Every race-control item received, newest first by timestamp and capped at 100. Every filter
    /// reads from this list.
    /// </summary>
    private readonly List<RaceControlItemViewModel> _allRaceControl = [];
    /// <summary>
    /// View models for the pit and selection panels, keyed by car number. Each is created once and
    /// then updated in place by the timing, telemetry and pit-stop streams.
    /// </summary>
    private readonly Dictionary<int, PitDriverViewModel> _drivers = [];
    /// <summary>
    /// Raw driver records used for track markers and race-control names. A position update for a
    /// driver missing here gets no marker.
    /// </summary>
    private readonly Dictionary<int, Driver> _driverProfiles = [];
    /// <summary>
    /// The last active position of each driver. RenderTrack replays these onto the markers whenever
    /// the canvas scale changes.
    /// </summary>
    private readonly Dictionary<int, PositionUpdate> _positions = [];
    private readonly EmbeddedSessionState _embeddedSession = new();
    private readonly AppSettingsStore _settingsStore;
    /// <summary>
    /// Avatar cache keyed by user id. It holds at most about 256 entries; LoadChatAvatarAsync
    /// evicts another entry when the cache grows past that.
    /// </summary>
    private readonly Dictionary<string, ImageSource> _chatAvatars = [];
    /// <summary>
    /// User ids with an identity request in flight, so a burst of messages from one user starts
    /// only one load.
    /// </summary>
    private readonly HashSet<string> _pendingAvatars = [];
    /// <summary>
    /// Per-user time before which no new avatar request is made. It is set for 30 seconds after an
    /// RPC failure.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _avatarRetryAfter = [];
    /// <summary>
    /// Drivers whose latest timing status is retired, stopped or out. ApplyTrackSelection keeps
    /// their markers hidden.
    /// </summary>
    private readonly HashSet<int> _retiredTrackDrivers = [];
    private readonly PlayerDocumentNavigation _playerNavigation = new();
    private readonly Dictionary<int, DriverMarker> _trackMarkers = [];
    /// <summary>
    /// Cancelled in the Closed handler. Loops and queued callbacks check it before touching UI or
    /// state.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    private readonly PaddockAccessCoordinator _paddockAccess;
    private readonly SessionService.SessionServiceClient _sessionClient;
    private readonly TimingService.TimingServiceClient _timingClient;
    private readonly DriverSelectionCoordinator _selectionCoordinator;
    /// <summary>
    /// Controls the auto-hide of the current chat notice. Showing a new notice cancels the previous
    /// timer so the new text is not hidden early.
    /// </summary>
    private CancellationTokenSource? _chatNoticeCts;
    /// <summary>
    /// _messageSending and _moderationPending block a second send or moderation while one is
    /// awaiting. _admissionLoopRunning keeps a single queue loop. _wasWaiting remembers that the
    /// last state was queued, so admission plays its animation once.
    /// </summary>
    private bool _messageSending, _moderationPending, _admissionLoopRunning, _wasWaiting;
    /// <summary>
    /// Local mute expiry taken from sanction events. While it lies in the future, SendMessageAsync
    /// refuses to send without asking the server.
    /// </summary>
    private DateTimeOffset? _mutedUntil;
    /// <summary>
    /// The latest validated media-metrics line. It is appended to the diagnostic tooltip built from
    /// p2p-diagnostic messages.
    /// </summary>
    private string _mediaMetrics = string.Empty;
    /// <summary>
    /// True while a scroll-to-end waits on the dispatcher. It stops bursts from queueing several
    /// scrolls and makes IsChatAtBottom report true in the meantime.
    /// </summary>
    private bool _chatScrollQueued;
    private RaceControlFeedType? _raceControlFilter;
    private TrackLayout? _trackLayout;
    private InMemoryRandomAccessStream? _paddockRadioStream;
    /// <summary>
    /// Generation counter for radio playback. Every play or stop increments it, and a load whose
    /// captured value no longer matches throws away its result.
    /// </summary>
    private int _paddockRadioRequest;
    private bool _isFullscreen;
    /// <summary>
    /// Token, HLS source and swarm of the document now shown in the player. A new token on the same
    /// source and swarm is pushed into the page instead of reloading it.
    /// </summary>
    private string? _loadedPlaybackToken, _loadedPlaybackSource, _loadedPlaybackSwarm;
    private bool _playerBridgeAttached;
    /// <summary>
    /// Environment.TickCount64 at the last xp-playing message. Zero means none has arrived yet.
    /// </summary>
    private long _lastPlaybackTick;
    /// <summary>
    /// Three stacked polylines that draw the circuit. EnsureTrackLines creates them lazily, and
    /// they are set back to null whenever TrackCanvas is cleared so they get rebuilt.
    /// </summary>
    private Polyline? _trackGlow, _trackOuter, _trackInner;
    private bool _vipModulesAllowed;
    /// <summary>
    /// Linked to _lifetime. Cancelling it stops every extra-module stream without closing the
    /// window.
    /// </summary>
    private CancellationTokenSource? _vipDataLifetime;
    /// <summary>
    /// Assigned in ConfigureNativeWindow, which the constructor calls before any handler that uses
    /// it can run.
    /// </summary>
    private Microsoft.UI.Dispatching.DispatcherQueueTimer _persistTimer = null!;
    private AppWindow? _appWindow;
    /// <summary>
    /// One-slot gate that runs LoadSecurePlayerAsync calls one at a time, so overlapping state
    /// pushes cannot set up or navigate the WebView at the same time.
    /// </summary>
    private readonly SemaphoreSlim _playerGate = new(1, 1);
    /// <summary>
    /// Outcome of the confirmation dialog: the trimmed reason, the duration in minutes (0 when
    /// permanent or not used) and whether the ban is permanent.
    /// </summary>
    private sealed record ModerationDecision(string Reason, int DurationMinutes, bool Permanent);
    /// <summary>
    /// Stores the services, builds the native window and registers lifecycle handlers. No network
    /// work starts here; loading waits for the first Activated event.
    /// </summary>
    public PaddockDiffusionWindow(AppSettingsStore settingsStore, PaddockAccessCoordinator paddockAccess,
        SessionService.SessionServiceClient sessionClient, TimingService.TimingServiceClient timingClient,
        DriverSelectionCoordinator selectionCoordinator)
    {
        InitializeComponent();
        WindowBrand.Apply(this);
        _settingsStore = settingsStore;
        _paddockAccess = paddockAccess;
        PredictionsPanel.Initialize(paddockAccess, false);
        _sessionClient = sessionClient;
        _timingClient = timingClient;
        _selectionCoordinator = selectionCoordinator;
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarDragRegion);
        Title = "Paddock Diffusion";
        ConfigureNativeWindow();
        // Teardown on close. Cancelling both token sources ends every loop, and the WebView, radio
        // and persist timer are stopped. The selection handler is detached here because
        // LoadPaddockAsync's finally block does not remove it. Leaving the admission queue is
        // fire-and-forget.
        Closed += (_, _) =>
        {
            IsNotificationActive = false;
            PaddockEasterEggCelebration.Stop();
            _lifetime.Cancel();
            _vipDataLifetime?.Cancel();
            _chatNoticeCts?.Cancel();
            _chatNoticeCts?.Dispose();
            PlayerWebView.Close();
            _selectionCoordinator.SelectionChanged -= OnDriverSelectionChanged;
            StopPaddockRadio();
            _persistTimer.Stop();
            _ = _paddockAccess.Client.LeaveAdmissionQueueAsync(new LeaveAdmissionQueueRequest());
        };
        // Start only when the module is actually shown.
        Activated += OnFirstActivated;
        // Tracks whether the window is in the foreground; any activation state other than
        // Deactivated counts as active.
        Activated += (_, args) =>
            IsNotificationActive = args.WindowActivationState != WindowActivationState.Deactivated;
    }

    public bool IsNotificationActive { get; private set; }
    public Task<bool> ShowEasterEggAsync(string key) => PaddockEasterEggCelebration.ShowEggAsync(key);
    public event EventHandler<bool>? ModuleVisibilityRequested;
    public event EventHandler? ControlCenterRequested;
    public event EventHandler? ShopRequested;

    /// <summary>
    /// Unsubscribes itself first, so the state is applied and the paddock is loaded exactly once,
    /// however often the window is activated later.
    /// </summary>
    private void OnFirstActivated(object sender, WindowActivatedEventArgs e)
    {
        Activated -= OnFirstActivated;
        ApplyPaddockState(_paddockAccess.State);
        _ = LoadPaddockAsync(_lifetime.Token);
    }

    /// <summary>
    /// Applies one access snapshot in priority order. A ban opens the control centre and closes the
    /// window. A lost session or revoked access closes it. Otherwise the method updates
    /// extra-module access, queue membership, live indicators, the waiting panel and moderation
    /// controls, then the player.
    /// </summary>
    private void ApplyPaddockState(PaddockState state)
    {
        // A state push can be queued before Close runs; after that, the UI must not be touched.
        if (_lifetime.IsCancellationRequested) return;
        if (state.Banned)
        {
            ControlCenterRequested?.Invoke(this, EventArgs.Empty);
            Close();
            return;
        }
        if (!state.SessionActive || !state.AccessGranted)
        {
            Close();
            return;
        }
        ApplyVipModuleAccess(state.AccessGranted && state.CanUseVipModules);
        // Joins the queue only when access is granted but the account is neither admitted nor
        // queued. A second call while the loop runs returns at once.
        if (state.AccessGranted && !state.AdmissionGranted && !state.WaitingForAdmission)
            _ = JoinAdmissionAsync(_lifetime.Token);
        LiveStateText.Text = state.StreamOnline ? "DIRECT" : "EN ATTENTE D’OBS";
        LiveIndicator.Fill = new SolidColorBrush(state.StreamOnline
            ? ColorHelper.FromArgb(255, 92, 212, 145) : ColorHelper.FromArgb(255, 119, 122, 128));
        // The waiting panel covers the player unless the stream is online and admission is
        // granted; either missing keeps it up.
        bool playable = state.StreamOnline && state.AdmissionGranted;
        PlayerWaitingPanel.Visibility = playable ? Visibility.Collapsed : Visibility.Visible;
        if (state.WaitingForAdmission)
        {
            PlayerWaitingTitle.Text = $"FILE D’ATTENTE · POSITION {state.QueuePosition}";
            PlayerWaitingDetail.Text = state.VipPriority
                ? "Capacité de sécurité atteinte. Ta priorité VIP reste active."
                : $"{state.QueueLength} personne(s) attendent. La place est conservée automatiquement.";
            AdmissionProgress.IsActive = true;
            AdmissionProgress.Visibility = Visibility.Visible;
            _wasWaiting = true;
        }
        else
        {
            PlayerWaitingTitle.Text = "LE DIRECT DÉMARRE DEPUIS OBS";
            PlayerWaitingDetail.Text = "La séance reste ouverte pendant les interruptions vidéo.";
            AdmissionProgress.IsActive = false;
            AdmissionProgress.Visibility = Visibility.Collapsed;
            // Animates only on the change from queued to admitted, so a player that was admitted
            // from the start does not flash.
            if (_wasWaiting && state.AdmissionGranted) AnimateAdmissionGranted();
            _wasWaiting = false;
        }
        ModerateButton.Visibility = state.CanModerate ? Visibility.Visible : Visibility.Collapsed;
        // LoadSecurePlayerAsync returns early when the token and source are unchanged, so calling
        // it on every state push is cheap.
        if (playable) _ = LoadSecurePlayerAsync(state);
    }

    /// <summary>
    /// Fades the player panel from 35% to full opacity over 420 ms with ease-out, after admission
    /// is granted.
    /// </summary>
    private void AnimateAdmissionGranted()
    {
        PlayerPanel.Opacity = 0.35;
        var animation = new DoubleAnimation
        {
            From = 0.35, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(420)),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        Storyboard.SetTarget(animation, PlayerPanel);
        Storyboard.SetTargetProperty(animation, "Opacity");
        var storyboard = new Storyboard();
        storyboard.Children.Add(animation);
        storyboard.Begin();
    }

    /// <summary>
    /// Polls the admission queue until cancelled. Each response is applied as a full state, so
    /// queue position, admission and closing all go through ApplyPaddockState.
    /// </summary>
    private async Task JoinAdmissionAsync(CancellationToken token)
    {
        if (_admissionLoopRunning) return;
        _admissionLoopRunning = true;
        try
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var state = await _paddockAccess.Client.JoinAdmissionQueueAsync(
                        new JoinAdmissionQueueRequest(), cancellationToken: token);
                    await EnqueueAsync(() => ApplyPaddockState(state));
                    // Re-polls every 4 seconds while waiting and every 20 seconds once admitted.
                    await Task.Delay(TimeSpan.FromSeconds(state.AdmissionGranted ? 20 : 4), token);
                }
                catch (RpcException exception) when (!token.IsCancellationRequested)
                {
                    // NotFound or PermissionDenied means access is gone, so the shared state is
                    // refreshed and the window closes. Any other RPC error retries after 10
                    // seconds.
                    if (exception.StatusCode is StatusCode.NotFound or StatusCode.PermissionDenied)
                    {
                        await _paddockAccess.RefreshAsync();
                        await EnqueueAsync(Close);
                        return;
                    }
                    await Task.Delay(TimeSpan.FromSeconds(10), token);
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (RpcException) when (token.IsCancellationRequested) { }
        finally { _admissionLoopRunning = false; }
    }

    private async void OnSendMessage(object sender, RoutedEventArgs e) => await SendMessageAsync();

    /// <summary>
    /// Only Enter sends. Marking the key handled keeps the text box from acting on it as well.
    /// </summary>
    private async void OnChatInputKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Enter) return;
        e.Handled = true;
        await SendMessageAsync();
    }

    /// <summary>
    /// Sends the trimmed input once per click or Enter press. Empty text or a send already in
    /// flight returns at once, and an active local mute shows a notice instead.
    /// </summary>
    private async Task SendMessageAsync()
    {
        string body = ChatInput.Text.Trim();
        if (body.Length == 0 || _messageSending) return;
        if (_mutedUntil is { } until && until > DateTimeOffset.UtcNow)
        {
            ShowChatNotice("Tu es temporairement muet dans le chat.");
            return;
        }
        _messageSending = true;
        // Locks the input while the request runs so the text cannot change before it is cleared on
        // success.
        ChatInput.IsReadOnly = true;
        try
        {
            var response = await _paddockAccess.Client.SendMessageAsync(
                new SendMessageRequest { Body = body }, cancellationToken: _lifetime.Token);
            if (_lifetime.IsCancellationRequested) return;
            if (response.Success)
            {
                ChatInput.Text = string.Empty;
                var message = response.ChatMessage;
                // The echoed message is inserted at once. A later created or updated event with
                // the same id replaces it in place, so it is not shown twice.
                if (message is not null && !string.IsNullOrWhiteSpace(message.MessageId))
                    AddOrReplaceMessage(message);
                // Scrolls to the end after one's own message, whatever the scroll position was.
                QueueChatScroll();
            }
            else ShowChatNotice(response.Message);
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (RpcException exception) { ShowChatNotice(exception.Status.Detail); }
        finally
        {
            _messageSending = false;
            // After the window closes, the controls are left alone.
            if (!_lifetime.IsCancellationRequested)
            {
                ChatInput.IsReadOnly = false;
                ChatInput.Focus(FocusState.Programmatic);
            }
        }
    }

    private void OnOpenModeration(object sender, RoutedEventArgs e)
    {
        // The moderation button acts on the list's current selection; with nothing selected, a
        // notice asks for one.
        if (ChatList.SelectedItem is not PaddockChatItem selected)
        {
            ShowChatNotice("Sélectionne d’abord un message.");
            return;
        }
        BuildModerationMenu(selected).ShowAt(ModerateButton);
    }

    private void OnChatItemRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        e.Handled = true;
        // ModerateButton is visible only when the state allows moderation, so this check limits
        // the right-click flyout to moderators.
        if (ModerateButton.Visibility != Visibility.Visible
            || sender is not FrameworkElement { DataContext: PaddockChatItem selected }) return;
        ChatList.SelectedItem = selected;
        BuildModerationMenu(selected).ShowAt((FrameworkElement)sender, e.GetPosition((UIElement)sender));
    }

    private void OnChatMessageClicked(object sender, ItemClickEventArgs e)
    {
        // A left click on a chat item opens the same flyout for moderators, anchored to that
        // item's container when one is realized.
        if (ModerateButton.Visibility != Visibility.Visible || e.ClickedItem is not PaddockChatItem selected) return;
        ChatList.SelectedItem = selected;
        if (ChatList.ContainerFromItem(selected) is FrameworkElement element)
            BuildModerationMenu(selected).ShowAt(element);
    }

    /// <summary>
    /// Builds the flyout from three checks on the selected message. Without sanction rights it
    /// offers only deletion or a disabled line explaining why nothing is possible. With them it
    /// offers warn, delete, three preset mutes, a custom mute and a ban.
    /// </summary>
    private MenuFlyout BuildModerationMenu(PaddockChatItem selected)
    {
        var menu = new MenuFlyout();
        menu.MenuFlyoutPresenterStyle = new Style(typeof(MenuFlyoutPresenter))
        {
            Setters =
            {
                new Setter(FrameworkElement.RequestedThemeProperty, ElementTheme.Dark),
                new Setter(Control.BackgroundProperty, Application.Current.Resources["MelralixPanelBrush"]),
                new Setter(Control.CornerRadiusProperty, new CornerRadius(12)),
            },
        };
        bool own = ChatModerationPresentation.IsOwnMessage(_paddockAccess.State, selected.Source);
        bool sanction = ChatModerationPresentation.CanSanction(_paddockAccess.State, selected.Source);
        bool delete = ChatModerationPresentation.CanDelete(_paddockAccess.State, selected.Source);
        // Without sanction rights, deletion is the only action that can be offered.
        if (!sanction)
        {
            if (delete) AddModerationItem(menu, own ? "Supprimer mon message" : "Supprimer le message",
                ChatModerationAction.Delete, selected, 0);
            else menu.Items.Add(new MenuFlyoutItem
            {
                Text = own ? "Message déjà supprimé" : "Compte protégé · rang identique ou supérieur",
                IsEnabled = false,
            });
            return menu;
        }
        AddModerationItem(menu, "Avertir", ChatModerationAction.Warn, selected, 0);
        if (delete) AddModerationItem(menu, "Supprimer le message", ChatModerationAction.Delete, selected, 0);
        menu.Items.Add(new MenuFlyoutSeparator());
        AddModerationItem(menu, "Muter 5 minutes", ChatModerationAction.Mute, selected, 5);
        AddModerationItem(menu, "Muter 15 minutes", ChatModerationAction.Mute, selected, 15);
        AddModerationItem(menu, "Muter 1 heure", ChatModerationAction.Mute, selected, 60);
        menu.Items.Add(new MenuFlyoutSeparator());
        // The custom mute opens the same dialog as the presets, prefilled with 5 minutes; the user
        // edits the duration there.
        AddModerationItem(menu, "Mute personnalisé…", ChatModerationAction.Mute, selected, 5);
        // Ban starts at 60 minutes; the dialog also offers a permanent option.
        AddModerationItem(menu, "Bannir de Paddock Diffusion…", ChatModerationAction.Ban, selected, 60);
        return menu;
    }

    /// <summary>
    /// Adds one item whose click asks for confirmation, then sends the moderation request and shows
    /// the server's message, followed by the username on success.
    /// </summary>
    private void AddModerationItem(MenuFlyout menu, string label, ChatModerationAction action,
        PaddockChatItem selected, int duration)
    {
        var item = new MenuFlyoutItem { Text = label };
        item.Click += async (_, _) =>
        {
            // Rights are checked again at click time because the state may have changed since the
            // menu was built.
            if (_moderationPending || !_paddockAccess.State.CanModerate) return;
            _moderationPending = true;
            try
            {
                ModerationDecision? decision = await ConfirmModerationAsync(action, selected, duration);
                if (decision is null || _lifetime.IsCancellationRequested) return;
                var response = await _paddockAccess.Client.ModerateChatAsync(new ModerateChatRequest
                {
                    Action = action, MessageId = selected.Source.MessageId, TargetUserId = selected.Source.UserId,
                    DurationMinutes = decision.DurationMinutes, Reason = decision.Reason,
                    Permanent = decision.Permanent,
                });
                ShowChatNotice(response.Success ? $"{response.Message} · {selected.Username}" : response.Message);
            }
            catch (RpcException exception) { ShowChatNotice(exception.Status.Detail); }
            finally { _moderationPending = false; }
        };
        menu.Items.Add(item);
    }

    /// <summary>
    /// Shows a confirmation dialog whose content depends on the action and returns null if the user
    /// cancels. Every action except Delete needs a reason. Mute and ban also need a duration,
    /// entered as a number plus a unit, unless the ban is permanent.
    /// </summary>
    private async Task<ModerationDecision?> ConfirmModerationAsync(
        ChatModerationAction action, PaddockChatItem selected, int duration)
    {
        bool requiresReason = action != ChatModerationAction.Delete;
        var reason = new TextBox
        {
            Header = "Motif obligatoire", PlaceholderText = "Explique la raison à cette personne",
            MaxLength = 200, MinHeight = 44, TextWrapping = TextWrapping.Wrap, AcceptsReturn = false,
        };
        AutomationProperties.SetName(reason, "Motif de la sanction");
        // The spin box allows 1 to 525600, which is 365 days in minutes. The validator checks the
        // converted total again because the unit multiplies it.
        var amount = new NumberBox
        {
            Header = "Durée", Value = Math.Max(1, duration), Minimum = 1, Maximum = 525600,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
        };
        var units = new ComboBox { Header = "Unité", HorizontalAlignment = HorizontalAlignment.Stretch, SelectedIndex = 0 };
        units.Items.Add("Minutes"); units.Items.Add("Heures"); units.Items.Add("Jours");
        var permanent = new CheckBox
        {
            Content = "Bannissement définitif",
            Visibility = action == ChatModerationAction.Ban ? Visibility.Visible : Visibility.Collapsed,
        };
        var error = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["MelralixAmberBrush"],
            Visibility = Visibility.Collapsed,
        };
        var content = new StackPanel { Spacing = 16 };
        if (requiresReason) content.Children.Add(reason);
        if (action is ChatModerationAction.Ban or ChatModerationAction.Mute)
        {
            content.Children.Add(amount); content.Children.Add(units); content.Children.Add(permanent);
            // A permanent ban ignores duration, so both duration controls are disabled while it is
            // checked.
            permanent.Checked += (_, _) => { amount.IsEnabled = false; units.IsEnabled = false; };
            permanent.Unchecked += (_, _) => { amount.IsEnabled = true; units.IsEnabled = true; };
        }
        content.Children.Add(error);
        // Written by the validation callback and read after the dialog closes. It stays 0 for
        // Warn, Delete and permanent bans.
        int minutes = 0;
        string title = action switch
        {
            ChatModerationAction.Delete => "Supprimer ce message ?",
            ChatModerationAction.Mute => $"Muter {selected.Username} ?",
            ChatModerationAction.Warn => $"Avertir {selected.Username} ?",
            _ => $"Bannir {selected.Username} du module ?",
        };
        bool confirmed = await MelralixDialog.ShowConfirmationAsync(RootGrid.XamlRoot, title,
            action == ChatModerationAction.Delete
                ? "Cette action sera immédiatement visible par tous les membres du paddock."
                : action == ChatModerationAction.Warn
                    ? "Le troisième avertissement de cette séance entraîne automatiquement 5 minutes de mute."
                : action == ChatModerationAction.Ban
                    ? "Le module sera fermé et inaccessible pendant la durée choisie. Le motif sera communiqué à cette personne."
                    : "La personne pourra toujours regarder le direct, mais ne pourra plus écrire pendant la durée choisie.",
            action == ChatModerationAction.Ban ? "BANNIR" : "CONFIRMER", content, () =>
            {
                // Runs when the user confirms; a false return signals that the input is invalid.
                // The reason is checked first; the duration is checked only when the reason
                // passed.
                string? problem = requiresReason && string.IsNullOrWhiteSpace(reason.Text)
                    ? "Indique un motif pour continuer." : null;
                if (problem is null && action is ChatModerationAction.Ban or ChatModerationAction.Mute
                    && permanent.IsChecked != true)
                {
                    // Converts to minutes with index 0 as minutes, 1 as hours (×60) and 2 as days
                    // (×1440). For example, 2 hours gives 120. 366 days gives 527040, which is
                    // above the limit, and 1.5 minutes fails the whole-number check.
                    double total = amount.Value * (units.SelectedIndex == 2 ? 1440 : units.SelectedIndex == 1 ? 60 : 1);
                    if (!double.IsFinite(total) || total < 1 || total > 525_600 || total != Math.Truncate(total))
                        problem = "Choisis une durée entière entre 1 minute et 365 jours.";
                    else minutes = (int)total;
                }
                error.Text = problem ?? string.Empty; error.Visibility = problem is null ? Visibility.Collapsed : Visibility.Visible;
                if (problem is not null) reason.Focus(FocusState.Programmatic);
                return problem is null;
            }, "ANNULER");
        // The reason is trimmed here; for Delete the box was never shown, so it is empty.
        return confirmed ? new ModerationDecision(reason.Text.Trim(), minutes, permanent.IsChecked == true)
            : null;
    }

    /// <summary>
    /// Shows a notice in the chat area and starts a fresh 4-second hide timer. Cancelling the old
    /// timer keeps an earlier notice's timer from hiding this one. An empty or blank message hides
    /// the notice at once.
    /// </summary>
    private void ShowChatNotice(string message)
    {
        _chatNoticeCts?.Cancel();
        _chatNoticeCts?.Dispose();
        _chatNoticeCts = new CancellationTokenSource();
        ChatNotice.Text = message;
        ChatNotice.Visibility = string.IsNullOrWhiteSpace(message) ? Visibility.Collapsed : Visibility.Visible;
        _ = HideChatNoticeAsync(_chatNoticeCts.Token);
    }

    private async Task HideChatNoticeAsync(CancellationToken token)
    {
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(4), token);
            // The delay continues on whatever context awaited it, so the hide is sent to the UI
            // thread and skipped if a newer notice or window close cancelled it.
            DispatcherQueue.TryEnqueue(() =>
            {
                if (!token.IsCancellationRequested && !_lifetime.IsCancellationRequested)
                    ChatNotice.Visibility = Visibility.Collapsed;
            });
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// The user counts as at the bottom when within 48 pixels of the end, when a scroll is already
    /// queued, or when no ScrollViewer is found yet.
    /// </summary>
    private bool IsChatAtBottom()
    {
        var scroll = FindChatScrollViewer(ChatList);
        return _chatScrollQueued || scroll is null || scroll.ScrollableHeight - scroll.VerticalOffset <= 48;
    }

    /// <summary>
    /// Queues one low-priority scroll to the last item after layout. The flag takes the TryEnqueue
    /// result, so a failed enqueue leaves the flag false and a later message can try again.
    /// </summary>
    private void QueueChatScroll()
    {
        if (_chatScrollQueued || _lifetime.IsCancellationRequested) return;
        _chatScrollQueued = DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
        {
            _chatScrollQueued = false;
            if (_lifetime.IsCancellationRequested || _chat.Count == 0) return;
            // Layout is forced first so a freshly inserted item has a container to scroll to.
            ChatList.UpdateLayout();
            ChatList.ScrollIntoView(_chat[_chat.Count - 1], ScrollIntoViewAlignment.Leading);
        });
    }

    /// <summary>
    /// Depth-first search of the visual tree that returns the first ScrollViewer found, which for a
    /// ListView is its template's internal scroller.
    /// </summary>
    private static ScrollViewer? FindChatScrollViewer(DependencyObject root)
    {
        if (root is ScrollViewer viewer) return viewer;
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            if (FindChatScrollViewer(VisualTreeHelper.GetChild(root, i)) is { } child) return child;
        return null;
    }

    /// <summary>
    /// Label positions relative to a marker centre, tried in order by ChooseLabel: right of the dot
    /// (middle, above, below), then left at −39, which is the 30-pixel label width plus a 9-pixel
    /// gap.
    /// </summary>
    private static readonly (double X, double Y)[] LabelOffsets =
    [(9, -9), (9, -29), (9, 11), (-39, -9), (-39, -29), (-39, 11)];

    private void OnChatTabClicked(object sender, RoutedEventArgs e) => SelectChatTab(false);
    private void OnPredictionsTabClicked(object sender, RoutedEventArgs e) => SelectChatTab(true);
    /// <summary>
    /// Switches between chat and predictions by toggling visibility and restyling both tab buttons.
    /// New brushes are built on each call.
    /// </summary>
    private void SelectChatTab(bool predictions)
    {
        ChatLayout.Visibility = predictions ? Visibility.Collapsed : Visibility.Visible;
        PredictionsScrollViewer.Visibility = PredictionsPanel.Visibility =
            predictions ? Visibility.Visible : Visibility.Collapsed;
        var selected = new SolidColorBrush(ColorHelper.FromArgb(255, 60, 37, 38));
        var selectedBorder = new SolidColorBrush(ColorHelper.FromArgb(255, 112, 64, 65));
        var transparent = new SolidColorBrush(Colors.Transparent);
        var idleForeground = (Brush)Application.Current.Resources["MelralixTextDimBrush"];
        var selectedForeground = new SolidColorBrush(Colors.White);
        ChatTabButton.Background = predictions ? transparent : selected;
        ChatTabButton.BorderBrush = predictions ? transparent : selectedBorder;
        ChatTabButton.Foreground = predictions ? idleForeground : selectedForeground;
        PredictionsTabButton.Background = predictions ? selected : transparent;
        PredictionsTabButton.BorderBrush = predictions ? selectedBorder : transparent;
        PredictionsTabButton.Foreground = predictions ? selectedForeground : idleForeground;
    }

    /// <summary>
    /// Binds the lists, subscribes to access events and the render loop, and loads chat history.
    /// The infinite delay keeps the method waiting until the window's token is cancelled, so the
    /// finally block detaches these handlers only on close.
    /// </summary>
    private async Task LoadPaddockAsync(CancellationToken token)
    {
        ChatList.ItemsSource = _chat;
        PitStopList.ItemsSource = _pitStops;
        RaceControlList.ItemsSource = _raceControl;
        _paddockAccess.StateChanged += OnPaddockStateChanged;
        _paddockAccess.EventReceived += OnPaddockEventReceived;
        _paddockAccess.Reconnected += OnChatReconnected;
        _paddockAccess.IdentitiesChanged += OnChatIdentitiesChanged;
        _selectionCoordinator.SelectionChanged += OnDriverSelectionChanged;
        CompositionTarget.Rendering += OnTrackRendering;
        try
        {
            await Task.WhenAll(
                RunDataChannelAsync(LoadMessagesAsync, token),
                Task.Delay(Timeout.Infinite, token));
        }
        catch (OperationCanceledException) { }
        catch (RpcException) when (token.IsCancellationRequested) { }
        finally
        {
            _paddockAccess.StateChanged -= OnPaddockStateChanged;
            _paddockAccess.EventReceived -= OnPaddockEventReceived;
            _paddockAccess.Reconnected -= OnChatReconnected;
            _paddockAccess.IdentitiesChanged -= OnChatIdentitiesChanged;
            CompositionTarget.Rendering -= OnTrackRendering;
        }
    }

    /// <summary>
    /// Runs a channel and retries with capped exponential backoff on transient RPC errors
    /// (DeadlineExceeded, ResourceExhausted, Unavailable). Any other RPC error ends the loop. A
    /// one-shot channel ends after its first success. A continuous one is restarted after the same
    /// delay whenever its stream ends normally.
    /// </summary>
    private async Task RunDataChannelAsync(Func<CancellationToken, Task> channel,
        CancellationToken token, bool continuous = false)
    {
        int failures = 0;
        while (!token.IsCancellationRequested)
        {
            try
            {
                await channel(token);
                if (!continuous) break;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { break; }
            catch (RpcException) when (token.IsCancellationRequested) { break; }
            catch (RpcException exception)
            {
                if (exception.StatusCode is not (StatusCode.DeadlineExceeded or StatusCode.ResourceExhausted
                    or StatusCode.Unavailable)) break;
            }
            // The failure count only grows during one call, up to 5. Delays are 2, 4, 8 and 16
            // seconds, then 30 seconds (2^5 = 32 capped), each plus up to one second of random
            // jitter.
            failures = Math.Min(failures + 1, 5);
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Min(30, Math.Pow(2, failures)) + Random.Shared.NextDouble()),
                    token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { break; }
        }
    }

    /// <summary>
    /// Fetches the recent message list and merges it on the UI thread. AddOrReplaceMessage updates
    /// messages already shown instead of duplicating them.
    /// </summary>
    private async Task LoadMessagesAsync(CancellationToken token)
    {
        var messages = await _paddockAccess.Client.ListMessagesAsync(new ListMessagesRequest(), cancellationToken: token);
        await EnqueueAsync(() =>
        {
            foreach (var message in messages.Messages)
                AddOrReplaceMessage(message);
        });
    }

    /// <summary>
    /// After a reconnect, history is fetched again so messages missed while disconnected are merged
    /// in.
    /// </summary>
    private void OnChatReconnected(object? sender, EventArgs e)
    {
        if (!_lifetime.IsCancellationRequested)
            _ = RunDataChannelAsync(LoadMessagesAsync, _lifetime.Token);
    }

    /// <summary>
    /// Handles identity changes (names or avatars). An empty id collection means every user. Only
    /// users who appear in the current chat are refreshed: their cached avatar and retry block are
    /// dropped, the avatar is reloaded, and history is refetched once so message data is refreshed
    /// too.
    /// </summary>
    private void OnChatIdentitiesChanged(IReadOnlyCollection<string> ids)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_lifetime.IsCancellationRequested) return;
            string[] changed = _chat.Select(item => item.Source.UserId).Distinct()
                .Where(id => ids.Count == 0 || ids.Contains(id)).ToArray();
            foreach (string id in changed)
            {
                _chatAvatars.Remove(id);
                _avatarRetryAfter.Remove(id);
                _ = LoadChatAvatarAsync(id);
            }
            if (changed.Length > 0) _ = RunDataChannelAsync(LoadMessagesAsync, _lifetime.Token);
        });
    }

    /// <summary>
    /// Loads the circuit outline and draws it on the UI thread. The token check avoids drawing a
    /// track for a session that was cancelled during the request.
    /// </summary>
    private async Task LoadTrackAsync(CancellationToken token)
    {
        _trackLayout = await _paddockAccess.Client.GetEmbeddedTrackAsync(new(), cancellationToken: token);
        token.ThrowIfCancellationRequested();
        await EnqueueAsync(RenderTrack);
    }

    /// <summary>
    /// Checks the session every 5 seconds until cancelled. An exception from one check ends this
    /// loop and returns control to RunDataChannelAsync's retry handling.
    /// </summary>
    private async Task RefreshEmbeddedSessionAsync(CancellationToken token)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));
        while (await timer.WaitForNextTickAsync(token))
            await SynchronizeEmbeddedSessionAsync(token);
    }

    /// <summary>
    /// Compares the current session with the one drawn and reloads drivers and track when needed.
    /// The key joins session id and circuit name. A changed key wipes every session-bound
    /// collection and the canvas before reloading. Commit runs only after both loads succeed, so an
    /// exception in either skips it.
    /// </summary>
    private async Task SynchronizeEmbeddedSessionAsync(CancellationToken token)
    {
        var session = await _sessionClient.GetSessionInfoAsync(new(), cancellationToken: token);
        string nextKey = $"{session.SessionId}:{session.CircuitName}";
        bool refresh = false;
        await EnqueueAsync(() =>
        {
            if (token.IsCancellationRequested) return;
            // The refresh decision also depends on whether drivers are loaded and whether the
            // track has at least three centreline points.
            refresh = _embeddedSession.NeedsRefresh(nextKey, _drivers.Count > 0, _trackLayout?.Centerline.Count >= 3);
            if (!_embeddedSession.HasChanged(nextKey)) return;
            _positions.Clear();
            _driverProfiles.Clear();
            _drivers.Clear();
            _retiredTrackDrivers.Clear();
            _pitStops.Clear();
            _raceControl.Clear();
            _allRaceControl.Clear();
            _trackMarkers.Clear();
            TrackCanvas.Children.Clear();
            _trackLayout = null;
            _trackGlow = _trackOuter = _trackInner = null;
            PitEmptyPanel.Visibility = RaceControlEmptyPanel.Visibility = Visibility.Visible;
            ApplyDriverSelection(null);
        });
        if (!refresh) return;
        await LoadDriversAsync(token);
        await LoadTrackAsync(token);
        await EnqueueAsync(() => { if (!token.IsCancellationRequested) _embeddedSession.Commit(nextKey); });
    }

    /// <summary>
    /// Loads the driver list and adds new drivers. It then reapplies the current selection and
    /// redraws, because markers need _driverProfiles.
    /// </summary>
    private async Task LoadDriversAsync(CancellationToken token)
    {
        var list = await _sessionClient.GetDriversAsync(new(), cancellationToken: token);
        await EnqueueAsync(() =>
        {
            foreach (var driver in list.Drivers)
            {
                if (token.IsCancellationRequested) return;
                _driverProfiles[driver.DriverNumber] = driver;
                // Existing view models are kept so the live timing and telemetry already shown on
                // them survive a reload.
                if (!_drivers.ContainsKey(driver.DriverNumber))
                    _drivers[driver.DriverNumber] = PitDriverViewModel.From(driver);
            }
            ApplyDriverSelection(_selectionCoordinator.SelectedDriverNumber);
            RenderTrack();
        });
    }

    /// <summary>
    /// Applies a pushed access event on the UI thread. Created and updated messages with an id go
    /// into the chat. Mute sanctions, including automatic ones, set the local mute expiry. A
    /// module-closed event closes the window.
    /// </summary>
    private void OnPaddockEventReceived(object? sender, PaddockEvent value)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_lifetime.IsCancellationRequested) return;
            if (value.Type is PaddockEventType.ChatMessageCreated or PaddockEventType.ChatMessageUpdated
                && !string.IsNullOrWhiteSpace(value.ChatMessage?.MessageId))
                AddOrReplaceMessage(value.ChatMessage);
            else if (value.Sanction is { } sanction)
            {
                if (sanction.Action == ChatModerationAction.Mute || sanction.AutomaticMute)
                    _mutedUntil = DateTimeOffset.FromUnixTimeSeconds(sanction.ExpiresAtUnix);
            }
            else if (value.Type == PaddockEventType.ModuleClosed) Close();
        });
    }

    /// <summary>
    /// Streams pit stops and keeps the eight-item list. Stops for drivers not yet loaded are
    /// dropped. A repeat of the same driver, lap and stop number updates the existing row instead
    /// of adding one.
    /// </summary>
    private async Task WatchPitStopsAsync(CancellationToken token)
    {
        using var call = _paddockAccess.Client.WatchEmbeddedPitStops(new SessionRequest(), cancellationToken: token);
        await foreach (var stop in call.ResponseStream.ReadAllAsync(token))
            await EnqueueAsync(() =>
            {
                if (!_drivers.TryGetValue(stop.DriverNumber, out var driver)) return;
                if (token.IsCancellationRequested) return;
                driver.ApplyPitStop(stop);
                // Stop numbers below 1 display as 1, and the match uses the same formatted text,
                // so a stop sent as 0 matches an existing stop 1.
                var existing = _pitStops.FirstOrDefault(item => item.DriverNumber == stop.DriverNumber &&
                    item.LapText == $"TOUR {stop.LapNumber}" && item.StopText == $"ARRÊT {Math.Max(1, stop.StopNumber)}");
                if (existing is not null)
                {
                    existing.DurationText = $"{stop.StopDurationSeconds:0.000} s";
                    existing.LaneTimeText = $"VOIE {stop.PitLaneDurationSeconds:0.0} s";
                    existing.ApplyTyres(stop);
                    return;
                }
                var (before, after) = (PitDriverViewModel.TyreVisual(stop.TyreBefore), PitDriverViewModel.TyreVisual(stop.TyreAfter));
                _pitStops.Insert(0, new PitStopRecordViewModel
                {
                    DriverNumber = driver.DriverNumber, Code = driver.Code, HeadshotUri = driver.HeadshotUri,
                    LapText = $"TOUR {stop.LapNumber}", DurationText = $"{stop.StopDurationSeconds:0.000} s",
                    LaneTimeText = $"VOIE {stop.PitLaneDurationSeconds:0.0} s", StopText = $"ARRÊT {Math.Max(1, stop.StopNumber)}",
                    TyreBeforeLetter = before.Letter, TyreBeforeBrush = before.Brush,
                    TyreAfterLetter = after.Letter, TyreAfterBrush = after.Brush, IsFastStop = stop.IsFastStop,
                });
                while (_pitStops.Count > 8) _pitStops.RemoveAt(_pitStops.Count - 1);
                PitEmptyPanel.Visibility = Visibility.Collapsed;
            });
    }

    /// <summary>
    /// Streams race-control items into the ordered master list, ignoring event ids it already
    /// holds, then refreshes the filtered view.
    /// </summary>
    private async Task WatchRaceControlAsync(CancellationToken token)
    {
        using var call = _paddockAccess.Client.WatchEmbeddedRaceControlFeed(new SessionRequest(), cancellationToken: token);
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
            await EnqueueAsync(() =>
            {
                // Driver codes and names are copied into a snapshot so the item is built from a
                // fixed map.
                var profiles = _driverProfiles.ToDictionary(pair => pair.Key,
                    pair => (pair.Value.Code, pair.Value.FullName));
                if (token.IsCancellationRequested) return;
                if (_allRaceControl.Any(a => a.EventId == update.EventId)) return;
                var item = RaceControlItemViewModel.From(update, profiles);
                // Inserts before the first older item. With timestamps 300, 200 and 100 and a new
                // item at 250, FindIndex returns 1 and the list becomes 300, 250, 200, 100. An
                // item with an equal timestamp goes after the existing one. An item older than all
                // goes at the end.
                int index = _allRaceControl.FindIndex(existing => existing.TimestampMs < item.TimestampMs);
                _allRaceControl.Insert(index < 0 ? _allRaceControl.Count : index, item);
                while (_allRaceControl.Count > 100) _allRaceControl.RemoveAt(_allRaceControl.Count - 1);
                RefreshRaceControlFilter();
            });
    }

    /// <summary>
    /// Keeps only active positions in _positions, then moves or hides the marker and reapplies
    /// visibility.
    /// </summary>
    private async Task WatchPositionsAsync(CancellationToken token)
    {
        using var call = _paddockAccess.Client.WatchEmbeddedPositions(new SessionRequest(), cancellationToken: token);
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
            await EnqueueAsync(() =>
            {
                if (token.IsCancellationRequested) return;
                if (update.IsActive) _positions[update.DriverNumber] = update;
                else _positions.Remove(update.DriverNumber);
                ApplyMarkerTarget(update);
                ApplyTrackSelection();
            });
    }

    /// <summary>
    /// Inserts a new message in creation-time order or updates an existing one in place. It then
    /// trims to 200, auto-scrolls only if the user was at the bottom, and starts an avatar load
    /// when none is cached.
    /// </summary>
    private void AddOrReplaceMessage(ChatMessage message)
    {
        var existing = _chat.FirstOrDefault(item => item.Source.MessageId == message.MessageId);
        // Read before inserting, because the insert changes the scrollable height.
        bool wasAtBottom = IsChatAtBottom();
        var avatar = _chatAvatars.TryGetValue(message.UserId, out var customAvatar)
            ? customAvatar : PresetAvatar(1);
        if (existing is not null) existing.UpdateMessage(message);
        else
        {
            int index = _chat.Count;
            while (index > 0 && _chat[index - 1].Source.CreatedAtUnix > message.CreatedAtUnix) index--;
            _chat.Insert(index, new PaddockChatItem(message, avatar));
        }
        while (_chat.Count > 200) _chat.RemoveAt(0);
        if (existing is null && wasAtBottom) QueueChatScroll();
        // customAvatar is null whenever the cache missed. LoadChatAvatarAsync ignores repeats
        // through its pending and retry checks.
        if (customAvatar is null) _ = LoadChatAvatarAsync(message.UserId);
    }

    /// <summary>
    /// Loads one user's avatar: a custom JPEG when present, otherwise a preset. The result is
    /// cached and pushed to every chat row from that user. Concurrent loads and retries within 30
    /// seconds of a failure are skipped.
    /// </summary>
    private async Task LoadChatAvatarAsync(string userId)
    {
        if (_pendingAvatars.Contains(userId) || _avatarRetryAfter.TryGetValue(userId, out var retry)
            && DateTimeOffset.UtcNow < retry) return;
        _pendingAvatars.Add(userId);
        try
        {
            var identity = await _paddockAccess.Client.GetChatIdentityAsync(
                new ChatIdentityRequest { UserId = userId }, cancellationToken: _lifetime.Token);
            ImageSource avatar = identity.CustomAvatarJpeg.Length > 0
                ? await DecodeAvatarAsync(identity.CustomAvatarJpeg.ToByteArray())
                : PresetAvatar(identity.AvatarPreset);
            await EnqueueAsync(() =>
            {
                _chatAvatars[userId] = avatar;
                // Past 256 cached avatars, one entry other than the one just added is evicted.
                if (_chatAvatars.Count > 256) _chatAvatars.Remove(_chatAvatars.Keys.First(key => key != userId));
                for (int index = 0; index < _chat.Count; index++)
                    if (_chat[index].Source.UserId == userId) _chat[index].UpdateAvatar(avatar);
            });
        }
        catch (OperationCanceledException) { }
        catch (RpcException)
        {
            // Only RPC failures block retries. Cancellation leaves no block so a later window can
            // retry.
            _avatarRetryAfter[userId] = DateTimeOffset.UtcNow.AddSeconds(30);
        }
        finally
        {
            _pendingAvatars.Remove(userId);
            // The retry map is cleared outright past 256 entries, which also lifts all pending
            // blocks.
            if (_avatarRetryAfter.Count > 256) _avatarRetryAfter.Clear();
        }
    }

    /// <summary>
    /// The preset number is clamped to 1–4; for example, preset 7 loads avatar-4 and preset 0 loads
    /// avatar-1.
    /// </summary>
    private static ImageSource PresetAvatar(int preset) =>
        new BitmapImage(new(
            $"ms-appx:///Assets/Avatars/avatar-{Math.Clamp(preset, 1, 4)}.png"));

    /// <summary>
    /// Decodes JPEG bytes into a BitmapImage through an in-memory stream.
    /// </summary>
    private static async Task<ImageSource> DecodeAvatarAsync(byte[] data)
    {
        var image = new BitmapImage();
        using var stream = new InMemoryRandomAccessStream();
        using (var writer = new Windows.Storage.Streams.DataWriter(stream))
        {
            writer.WriteBytes(data);
            await writer.StoreAsync();
            // Detaching keeps the stream open when the writer is disposed. Seeking back to 0 lets
            // the image read from the start.
            writer.DetachStream();
        }
        stream.Seek(0);
        await image.SetSourceAsync(stream);
        return image;
    }

    /// <summary>
    /// Access state can change off the UI thread, so it is applied through the dispatcher.
    /// </summary>
    private void OnPaddockStateChanged(object? sender, PaddockState state)
    {
        DispatcherQueue.TryEnqueue(() => ApplyPaddockState(state));
    }

    /// <summary>
    /// Runs an action on the UI thread and returns a task that completes when it has run.
    /// Exceptions are passed to the awaiting caller. If the dispatcher refuses the item, the task
    /// is cancelled, which callers see as OperationCanceledException. Asynchronous continuations
    /// keep the awaiting loop from resuming inside the dispatcher callback.
    /// </summary>
    private Task EnqueueAsync(Action action)
    {
        var completion = new TaskCompletionSource(
            TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(() =>
        {
            try { action(); completion.SetResult(); }
            catch (Exception exception) { completion.SetException(exception); }
        })) completion.SetCanceled();
        return completion.Task;
    }

    /// <summary>
    /// Streams timing updates. Drivers who are retired, stopped or out are hidden from the track,
    /// and the rest are shown again. Updates for known drivers go to their view models.
    /// </summary>
    private async Task WatchTimingAsync(CancellationToken token)
    {
        using var call = _timingClient.StreamTiming(new SessionRequest(), cancellationToken: token);
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
            await EnqueueAsync(() =>
            {
                if (update.RaceStatus is DriverRaceStatus.Retired or DriverRaceStatus.Stopped or DriverRaceStatus.Out)
                    _retiredTrackDrivers.Add(update.DriverNumber);
                else _retiredTrackDrivers.Remove(update.DriverNumber);
                ApplyTrackSelection();
                if (_drivers.TryGetValue(update.DriverNumber, out var driver)) driver.ApplyTiming(update);
            });
    }

    /// <summary>
    /// Streams telemetry into the view models of known drivers; other updates are dropped.
    /// </summary>
    private async Task WatchTelemetryAsync(CancellationToken token)
    {
        using var call = _paddockAccess.Client.WatchEmbeddedTelemetry(new SessionRequest(), cancellationToken: token);
        await foreach (var update in call.ResponseStream.ReadAllAsync(token))
            await EnqueueAsync(() =>
            {
                if (_drivers.TryGetValue(update.DriverNumber, out var driver))
                {
                    if (token.IsCancellationRequested) return;
                    driver.ApplyTelemetry(update);
                }
            });
    }

    private void OnDriverSelectionChanged(object? sender, DriverSelectionChangedEventArgs args)
    {
        DispatcherQueue.TryEnqueue(() => ApplyDriverSelection(args.DriverNumber));
    }

    /// <summary>
    /// Marks the chosen driver, or none, across every view model and shows or hides the detail
    /// panel, badge and show-all button. A number with no loaded driver is treated as no selection.
    /// The redraw applies the same selection to track markers.
    /// </summary>
    private void ApplyDriverSelection(int? driverNumber)
    {
        foreach (var item in _drivers.Values) item.IsSelected = item.DriverNumber == driverNumber;
        if (driverNumber is { } number && _drivers.TryGetValue(number, out var selected))
        {
            SelectedDriverPanel.DataContext = selected;
            SelectedDriverPanel.Visibility = Visibility.Visible;
            PitSelectionEmpty.Visibility = Visibility.Collapsed;
            FollowedDriverText.Text = "SUIVI · " + selected.Code;
            FollowedDriverBadge.Visibility = Visibility.Visible;
            TrackShowAllButton.Visibility = Visibility.Visible;
        }
        else
        {
            SelectedDriverPanel.DataContext = null;
            SelectedDriverPanel.Visibility = Visibility.Collapsed;
            PitSelectionEmpty.Visibility = Visibility.Visible;
            FollowedDriverBadge.Visibility = Visibility.Collapsed;
            TrackShowAllButton.Visibility = Visibility.Collapsed;
        }
        RenderTrack();
    }

    private void OnPitStopItemClicked(object sender, ItemClickEventArgs e)
    {
        // Selection goes through the shared coordinator instead of being applied here. This window
        // reacts through OnDriverSelectionChanged like other subscribers.
        if (e.ClickedItem is PitStopRecordViewModel item) _selectionCoordinator.Select(item.DriverNumber, this);
    }

    private void OnShowAllDrivers(object sender, RoutedEventArgs e) => _selectionCoordinator.Select(null, this);

    private void OnRaceControlDriverClicked(object sender, RoutedEventArgs e)
    {
        // Items with driver number 0 or below are not linked to a driver and do nothing.
        if (sender is Button { Tag: int driverNumber } && driverNumber > 0)
            _selectionCoordinator.Select(driverNumber, this);
    }

    /// <summary>
    /// Maps the button tag to a feed type; any unknown tag means all. It then refreshes the list
    /// and dims every filter button except the pressed one to 55%.
    /// </summary>
    private void OnPaddockRaceFilterClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag }) return;
        _raceControlFilter = tag switch
        {
            "Radio" => RaceControlFeedType.Radio,
            "Incident" => RaceControlFeedType.Incident,
            "Decision" => RaceControlFeedType.Decision,
            _ => null,
        };
        RefreshRaceControlFilter();
        foreach (var button in new[] { PaddockAllFilter, PaddockRadioFilter, PaddockIncidentFilter, PaddockDecisionFilter })
            button.Opacity = button == sender ? 1 : 0.55;
    }

    /// <summary>
    /// Makes _raceControl match the filtered master list in order with the fewest changes. Items
    /// already in place are skipped, misplaced ones are moved and missing ones inserted, then extra
    /// items are cut from the end.
    /// </summary>
    private void RefreshRaceControlFilter()
    {
        var filtered = _allRaceControl
            .Where(item => _raceControlFilter is not { } filter || item.Type == filter)
            .Take(100)
            .ToArray();
        for (int index = 0; index < filtered.Length; index++)
        {
            // For example, with the view holding A, C and filtered as A, B, C: A is in place, B is
            // inserted at 1, and C, now at 2, is in place.
            if (index < _raceControl.Count && ReferenceEquals(_raceControl[index], filtered[index])) continue;
            int existingIndex = _raceControl.IndexOf(filtered[index]);
            if (existingIndex >= 0) _raceControl.Move(existingIndex, index);
            else _raceControl.Insert(index, filtered[index]);
        }
        while (_raceControl.Count > filtered.Length) _raceControl.RemoveAt(_raceControl.Count - 1);
        RaceControlEmptyPanel.Visibility = _raceControl.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnTrackDriverClicked(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: int driverNumber }) _selectionCoordinator.Select(driverNumber, this);
    }

    /// <summary>
    /// Plays a radio clip whose HTTPS address without user info is taken from the button's Tag. The
    /// previous clip is stopped, then audio is fetched through the paddock client, copied into
    /// memory and played. Each click takes a new request number so a slower earlier fetch cannot
    /// start playing over a newer one.
    /// </summary>
    private async void OnPaddockPlayRadio(object sender, RoutedEventArgs e)
    {
        if (PaddockRadioPlayer.MediaPlayer is not { } player
            || sender is not FrameworkElement { Tag: string uriValue }
            || !Uri.TryCreate(uriValue, UriKind.Absolute, out var uri)
            || uri.Scheme != Uri.UriSchemeHttps || uri.UserInfo.Length != 0) return;
        PaddockRadioStatus.Text = "Chargement…";
        PaddockRadioBar.Visibility = Visibility.Visible;
        // Clicking A (request 1) and then B (request 2) before A's reply arrives makes A's check 1
        // ≠ 2 fail, so A returns without touching the player.
        int request = ++_paddockRadioRequest;
        player.MediaEnded -= OnPaddockRadioEnded;
        player.MediaFailed -= OnPaddockRadioFailed;
        player.Pause();
        PaddockRadioPlayer.Source = null;
        _paddockRadioStream?.Dispose();
        _paddockRadioStream = null;
        CancellationToken token = _lifetime.Token;
        InMemoryRandomAccessStream? stream = null;
        try
        {
            var audio = await _paddockAccess.Client.GetEmbeddedRadioAsync(new RadioClipRequest
            {
                ClipId = uri.AbsoluteUri,
            }, cancellationToken: token);
            // Checked again after the build because another click may have come in during
            // StoreAsync.
            if (request != _paddockRadioRequest || token.IsCancellationRequested) return;
            stream = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(stream))
            {
                writer.WriteBytes(audio.AudioData.ToByteArray());
                await writer.StoreAsync();
                writer.DetachStream();
            }
            stream.Seek(0);
            var playbackItem = new MediaPlaybackItem(MediaSource.CreateFromStream(stream, audio.ContentType));
            if (request != _paddockRadioRequest || token.IsCancellationRequested)
            {
                stream.Dispose();
                return;
            }
            // The field takes ownership of the stream here. StopPaddockRadio or the next play
            // disposes it.
            _paddockRadioStream = stream;
            PaddockRadioPlayer.Source = playbackItem;
            PaddockRadioStatus.Text = "● DIFFUSION EN DIRECT";
            player.MediaEnded += OnPaddockRadioEnded;
            player.MediaFailed += OnPaddockRadioFailed;
            player.Play();
        }
        catch (Exception)
        {
            // Disposes a stream that never reached the field. The stop runs only if this is still
            // the latest request, so a failed old load does not stop a newer clip.
            if (stream != _paddockRadioStream) stream?.Dispose();
            if (!token.IsCancellationRequested && request == _paddockRadioRequest) StopPaddockRadio();
        }
    }

    private void OnPaddockStopRadio(object sender, RoutedEventArgs e) => StopPaddockRadio();

    private void OnPaddockRadioEnded(MediaPlayer sender, object args) => QueueRadioStop(sender);

    private void OnPaddockRadioFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args) => QueueRadioStop(sender);

    /// <summary>
    /// MediaPlayer events fire off the UI thread. The request number is taken at event time, and
    /// the stop runs only if no newer play or stop happened and the player is the same one.
    /// </summary>
    private void QueueRadioStop(MediaPlayer sender)
    {
        int request = _paddockRadioRequest;
        DispatcherQueue.TryEnqueue(() =>
        {
            if (request == _paddockRadioRequest && sender == PaddockRadioPlayer.MediaPlayer) StopPaddockRadio();
        });
    }

    /// <summary>
    /// Increments the request number first, which voids any load in progress. It then detaches
    /// handlers, pauses, releases the source and stream, and hides the bar.
    /// </summary>
    private void StopPaddockRadio()
    {
        _paddockRadioRequest++;
        if (PaddockRadioPlayer.MediaPlayer is { } player)
        {
            player.MediaEnded -= OnPaddockRadioEnded;
            player.MediaFailed -= OnPaddockRadioFailed;
            player.Pause();
        }
        PaddockRadioPlayer.Source = null;
        _paddockRadioStream?.Dispose();
        _paddockRadioStream = null;
        PaddockRadioBar.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Toggling chat only applies in fullscreen. The telemetry column holds the chat there, and the
    /// chat column's width goes to zero when hidden so the video widens.
    /// </summary>
    private void OnToggleChat(object sender, RoutedEventArgs e)
    {
        if (!_isFullscreen) return;

        bool show = ChatPanel.Visibility != Visibility.Visible;
        ChatPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

        if (_isFullscreen)
        {
            TelemetryColumn.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            Workspace.ColumnDefinitions[1].Width = show
                ? new GridLength(0.72, GridUnitType.Star)
                : new GridLength(0);
        }

        ToolTipService.SetToolTip(ChatOverlayButton, show ? "Masquer le chat" : "Afficher le chat");
    }
    /// <summary>
    /// Switches between the fullscreen and overlapped presenters and rearranges the grid. In
    /// fullscreen the bottom rail and track are removed, and the telemetry column gives its whole
    /// height to chat. Leaving fullscreen shows everything again and recomputes the compact layout
    /// from the current size.
    /// </summary>
    private void OnToggleFullscreen(object sender, RoutedEventArgs e)
    {
        if (_appWindow is null) return;
        _isFullscreen = !_isFullscreen;

        if (_isFullscreen)
        {
            _appWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
            // Row 1 holds the bottom rail; at zero height the video gets the full window height.
            Workspace.RowDefinitions[1].Height = new GridLength(0);
            BottomRail.Visibility = TrackPanel.Visibility = Visibility.Collapsed;
            TelemetryColumn.RowDefinitions[0].Height = new GridLength(0);
            TelemetryColumn.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            TelemetryColumn.Visibility = ChatPanel.Visibility;
            ChatOverlayButton.Visibility = Visibility.Visible;
            Workspace.ColumnDefinitions[0].Width = new GridLength(2.5, GridUnitType.Star);
            Workspace.ColumnDefinitions[1].Width = ChatPanel.Visibility == Visibility.Visible
                ? new GridLength(0.72, GridUnitType.Star) : new GridLength(0);
            TitleBarDragRegion.Visibility = Visibility.Collapsed;
            FullscreenIcon.Glyph = "\uE73F";
            ToolTipService.SetToolTip(FullscreenButton, "Quitter le plein écran");
        }
        else
        {
            // Restore the captioned window before reattaching the compact layout.
            _appWindow.SetPresenter(AppWindowPresenterKind.Overlapped);
            TitleBarDragRegion.Visibility = Visibility.Visible;
            ChatPanel.Visibility = Visibility.Visible;
            ChatOverlayButton.Visibility = Visibility.Collapsed;
            BottomRail.Visibility = TrackPanel.Visibility = Visibility.Visible;
            TelemetryColumn.Visibility = Visibility.Visible;
            TelemetryColumn.RowDefinitions[0].Height = ChatPanel.Visibility == Visibility.Visible
                ? new GridLength(0.42, GridUnitType.Star) : new GridLength(1, GridUnitType.Star);
            TelemetryColumn.RowDefinitions[1].Height = ChatPanel.Visibility == Visibility.Visible
                ? new GridLength(0.58, GridUnitType.Star) : new GridLength(0);
            Workspace.ColumnDefinitions[0].Width = new GridLength(2.5, GridUnitType.Star);
            FullscreenIcon.Glyph = "\uE740";
            ToolTipService.SetToolTip(FullscreenButton, "Plein écran");

            // Compact Paddock Diffusion must follow its pane exactly. Do not wait for
            // a future resize event, and do not reuse row 1 from fullscreen metrics.
            ApplyResponsiveLayout(RootGrid.ActualWidth, RootGrid.ActualHeight);
        }
    }

    /// <summary>
    /// Resizes during fullscreen are ignored so they do not overwrite the fullscreen layout.
    /// </summary>
    private void OnRootSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (_isFullscreen) return;
        ApplyResponsiveLayout(e.NewSize.Width, e.NewSize.Height);
    }

    /// <summary>
    /// Compact layout. Below 860 pixels wide the side column is a fixed 280 pixels; otherwise it
    /// takes 0.82 of a star next to the player's 2.5. For example, 800 pixels wide gives the fixed
    /// 280-pixel column.
    /// </summary>
    private void ApplyResponsiveLayout(double width, double height)
    {
        bool narrow = width < 860;
        TelemetryColumn.Visibility = Visibility.Visible;
        BottomRail.Visibility = Visibility.Visible;
        Workspace.ColumnDefinitions[1].Width = narrow ? new GridLength(280) : new GridLength(0.82, GridUnitType.Star);
        Workspace.ColumnDefinitions[0].Width = new GridLength(2.5, GridUnitType.Star);
        Grid.SetColumnSpan(BottomRail, 1);
        Grid.SetRowSpan(TelemetryColumn, 2);
        TelemetryColumn.RowDefinitions[0].Height = new GridLength(0.42, GridUnitType.Star);
        TelemetryColumn.RowDefinitions[1].Height = new GridLength(0.58, GridUnitType.Star);
        // Genuine height reduction, not fractional scaling of a fixed pixel grid:
        // otherwise the chat, race control and driver cards become unreadable.
        Workspace.RowDefinitions[1].Height = new GridLength(height < 620 ? 230 : 280);
        BottomRail.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
        BottomRail.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
    }

    /// <summary>
    /// True within 12 seconds of the last xp-playing message. A tick at 100000 ms read at 110000 ms
    /// gives 10000 &lt; 12000, which counts as advancing.
    /// </summary>
    public bool IsPlaybackAdvancing => _lastPlaybackTick != 0 && Environment.TickCount64 - _lastPlaybackTick < 12_000;

    /// <summary>
    /// Loads or refreshes the player under the gate. It returns early without a token or while the
    /// stream is offline or admission is missing. It skips the work when token and source are
    /// unchanged, and only swaps the token when the source and swarm are the same. Otherwise it
    /// builds a new document and navigates to it. Any failure clears the loaded token so the next
    /// state push retries.
    /// </summary>
    private async Task LoadSecurePlayerAsync(PaddockState state)
    {
        if (!state.StreamOnline || !state.AdmissionGranted || string.IsNullOrWhiteSpace(state.PlaybackToken)) return;
        try { await _playerGate.WaitAsync(_lifetime.Token); }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { return; }
        try
        {
            // Source and swarm must both match for the loaded page to stay in use.
            bool sameSource = _loadedPlaybackSource == state.PeerAssistedHlsUri
                && _loadedPlaybackSwarm == state.P2PSwarmId;
            if (_loadedPlaybackToken == state.PlaybackToken && sameSource || _lifetime.IsCancellationRequested) return;
            string document = BuildPlayerDocument(state);
            await PlayerWebView.EnsureCoreWebView2Async();
            // WebView handlers are attached once per control and stay for the window's life.
            if (!_playerBridgeAttached)
            {
                var core = PlayerWebView.CoreWebView2;
                core.Settings.AreHostObjectsAllowed = false;
                core.Settings.AreDefaultContextMenusEnabled = false;
                core.Settings.AreDevToolsEnabled = false;
                // Every permission request is denied and new windows are swallowed, so the page
                // cannot open popups or reach devices.
                core.PermissionRequested += (_, args) => args.State = CoreWebView2PermissionState.Deny;
                core.NewWindowRequested += (_, args) => args.Handled = true;
                // Each navigation must pass the navigation filter, redirects included.
                core.NavigationStarting += (_, args) =>
                    args.Cancel = !_playerNavigation.TryAllow(args.Uri, args.IsRedirected);
                core.WebMessageReceived += (_, args) =>
                {
                    // Messages are accepted only from the locally loaded document, whose source
                    // reads about:blank. Non-string messages make TryGetWebMessageAsString throw
                    // ArgumentException, and they are ignored.
                    if (!string.Equals(args.Source, "about:blank",
                        StringComparison.OrdinalIgnoreCase)) return;
                    try { ApplyPlayerStatus(args.TryGetWebMessageAsString()); }
                    catch (ArgumentException) { }
                };
                // A failed navigation or a crashed WebView process clears the loaded token, so the
                // next state push rebuilds the page.
                core.NavigationCompleted += (_, args) =>
                {
                    if (args.IsSuccess) return;
                    _loadedPlaybackToken = null;
                    ApplyPlayerStatus("boot-error");
                };
                core.ProcessFailed += (_, _) =>
                {
                    _loadedPlaybackToken = null;
                    ApplyPlayerStatus("boot-error");
                };
                _playerBridgeAttached = true;
            }
            // Same source with a different token: update the running page instead of reloading,
            // which would interrupt playback.
            if (_loadedPlaybackToken is not null && sameSource)
            {
                string response = await PlayerWebView.CoreWebView2.ExecuteScriptAsync(
                    "(()=>{if(typeof window.updateToken!=='function')return false;" +
                    $"window.updateToken({JsonSerializer.Serialize(state.PlaybackToken)});return true;}})()");
                // ExecuteScriptAsync returns the script result as JSON, so the reply is the text
                // true only when the page had updateToken. Otherwise the stored token stays old
                // and the next push tries again.
                if (response == "true") _loadedPlaybackToken = state.PlaybackToken;
                return;
            }
            _loadedPlaybackToken = state.PlaybackToken;
            _loadedPlaybackSource = state.PeerAssistedHlsUri;
            _loadedPlaybackSwarm = state.P2PSwarmId;
            // Maps the bundled Assets/Web/P2P folder to the virtual HTTPS host, so the page's
            // scripts and styles load from disk under an origin the CSP allows.
            string assetDirectory = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Web", "P2P");
            PlayerWebView.CoreWebView2.SetVirtualHostNameToFolderMapping("melralix-assets.local",
                assetDirectory, CoreWebView2HostResourceAccessKind.Allow);
            // Registers the document with the navigation filter before navigating, because
            // NavigationStarting asks that filter about this same navigation.
            _playerNavigation.Prepare(document);
            PlayerWebView.NavigateToString(document);
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception exception)
        {
            // Never render the exception's inner messages: transient media credentials
            // may appear in URL validation errors from native WebView2 inputs.
            _loadedPlaybackToken = null;
            ApplyPlayerStatus("unavailable");
            // Only the exception type name goes to diagnostics.
            App.WriteDiagnostic("PaddockPlayer", new InvalidOperationException(exception.GetType().Name));
        }
        finally { _playerGate.Release(); }
    }

    /// <summary>
    /// Builds the self-contained player page. A per-document nonce and a CSP limit scripts and
    /// styles to this page and the virtual asset host, and limit connections to the media and
    /// tracker origins. The stream settings are passed as JSON literals to the player script.
    /// </summary>
    private static string BuildPlayerDocument(PaddockState state)
    {
        // SecureOrigin throws for a non-HTTPS media URI. The exception reaches
        // LoadSecurePlayerAsync's catch, which shows the stream as unavailable.
        string mediaOrigin = SecureOrigin(state.PeerAssistedHlsUri, Uri.UriSchemeHttps);
        string trackerOrigin = string.IsNullOrWhiteSpace(state.PrivateTrackerUri)
            ? string.Empty : SecureOrigin(state.PrivateTrackerUri, "wss");
        // A fresh random nonce per build means a cached or earlier document's inline blocks do not
        // match this page's policy.
        string nonce = Guid.NewGuid().ToString("N");
        // HTML-encoded because the policy is placed inside a content attribute.
        string csp = WebUtility.HtmlEncode(
            $"default-src 'none'; script-src 'nonce-{nonce}' https://melralix-assets.local; " +
            $"style-src 'nonce-{nonce}' https://melralix-assets.local; connect-src https://melralix-assets.local {mediaOrigin} {trackerOrigin}; " +
            $"img-src https://melralix-assets.local data:; media-src blob: {mediaOrigin}; worker-src blob: https://melralix-assets.local; base-uri 'none'; form-action 'none'");
        // JsonSerializer output is a valid JavaScript literal, so values are embedded as data, not
        // as code.
        string sourceJson = JsonSerializer.Serialize(state.PeerAssistedHlsUri);
        string tokenJson = JsonSerializer.Serialize(state.PlaybackToken);
        string swarmJson = JsonSerializer.Serialize(state.P2PSwarmId);
        string trackerJson = JsonSerializer.Serialize(state.PrivateTrackerUri);
        string stunJson = JsonSerializer.Serialize(state.P2PStunUris.Select(url => new { urls = url }));
        // Uploading to peers is allowed only when CanRelayOnWindows approves the current
        // connection.
        string uploadJson = CanRelayOnWindows() ? "true" : "false";

        // In this $$ raw string, {{name}} is interpolated and single braces stay literal for CSS
        // and JavaScript. If the script fails at startup, it shows a message and posts boot-error
        // back to the host.
        return $$"""
<!doctype html><html><head><meta charset="utf-8"><meta name="viewport" content="width=device-width,initial-scale=1">
<meta http-equiv="Content-Security-Policy" content="{{csp}}">
<link rel="stylesheet" href="https://melralix-assets.local/plyr.css">
<style nonce="{{nonce}}">html,body{margin:0;width:100%;height:100%;background:#101115;overflow:hidden}
:root{--plyr-color-main:#c73530;--plyr-video-background:#101115}video,.plyr{width:100%;height:100%}video{object-fit:contain}
#state{position:fixed;inset:0;display:flex;flex-direction:column;align-items:center;justify-content:center;gap:12px;color:#b7bdc9;font:14px system-ui;pointer-events:none}
#state[hidden]{display:none}#retry{pointer-events:auto;background:#c73530;color:white;border:0;border-radius:8px;padding:10px 18px;cursor:pointer}</style>
<script src="https://melralix-assets.local/hls.js"></script>
<script src="https://melralix-assets.local/p2ploader.js"></script>
<script src="https://melralix-assets.local/plyr.js"></script>
<script src="https://melralix-assets.local/media-policy.js"></script>
<script src="https://melralix-assets.local/melralix-player.js"></script></head>
<body><video id="video" autoplay muted playsinline controls></video>
<div id="state"><span>Connexion au direct…</span><button id="retry" hidden>Réessayer</button></div>
<script nonce="{{nonce}}">
try {
const player=MelralixPlayer.start({source:{{sourceJson}},swarm:{{swarmJson}},tracker:{{trackerJson}},
  token:{{tokenJson}},iceServers:{{stunJson}},uploadAllowed:{{uploadJson}}});
window.updateToken=value=>player.updateToken(value);
addEventListener('beforeunload',()=>player.destroy(),{once:true});
} catch {
  document.querySelector('#state span').textContent='Impossible de démarrer le lecteur. Vérifie Microsoft Edge WebView2.';
  window.chrome?.webview?.postMessage('boot-error');
}
</script></body></html>
""";
    }

    // Enable relay only while Windows reports an unrestricted, non-roaming connection
    // that is within its data limit.
    private static bool CanRelayOnWindows()
    {
        try
        {
            var cost = Windows.Networking.Connectivity.NetworkInformation.GetInternetConnectionProfile()?.GetConnectionCost();
            // No connection profile gives a null cost, and that counts as not allowed, as does any
            // exception from the query.
            return cost is not null && cost.NetworkCostType == Windows.Networking.Connectivity.NetworkCostType.Unrestricted
                && !cost.OverDataLimit && !cost.Roaming;
        }
        catch { return false; }
    }

    /// <summary>
    /// Returns only the scheme, host and port of an absolute URI with the required scheme and no
    /// user info, suitable for a CSP source list. Anything else throws.
    /// </summary>
    private static string SecureOrigin(string value, string scheme)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri)
            || !uri.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase) || uri.UserInfo.Length != 0)
            throw new InvalidOperationException("An encrypted media origin is required.");
        return uri.GetLeftPart(UriPartial.Authority);
    }

    /// <summary>
    /// Parses status messages from the player page. Metrics and diagnostics are validated and
    /// stored or shown as a tooltip. boot-error shows the waiting panel. xp-playing records a
    /// progress tick. Any other value sets the mode label and health dot, with unknown values
    /// falling back to the neutral label.
    /// </summary>
    private void ApplyPlayerStatus(string status)
    {
        if (_lifetime.IsCancellationRequested) return;
        if (status.StartsWith("media-metrics|", StringComparison.Ordinal))
        {
            var parts = status.Split('|');
            // Requires exactly five fields, each a non-negative whole number, or the message is
            // dropped and the last valid metrics text stays.
            if (parts.Length == 5 && parts.Skip(1).All(value => long.TryParse(value, out var number) && number >= 0))
                _mediaMetrics = $"\nHTTP : {parts[1]} octets · P2P envoyé : {parts[3]} octets · Reconnexions : {parts[4]}";
            return;
        }
        if (status.StartsWith("p2p-diagnostic|", StringComparison.Ordinal))
        {
            var parts = status.Split('|');
            // Requires six finite, non-negative numbers parsed with the invariant culture. Then it
            // shows buffer, connection, relay, peers, errors and P2P bytes, followed by the last
            // media metrics.
            if (parts.Length == 7 && parts.Skip(1).All(value => double.TryParse(value,
                System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var number)
                && double.IsFinite(number) && number >= 0))
                ToolTipService.SetToolTip(PlaybackModeText,
                    $"Tampon : {parts[1]} s · Connexion non limitée : {parts[2]} · Relais : {parts[3]}\n" +
                    $"Pairs connectés : {parts[4]} · Erreurs : {parts[5]} · Octets reçus en P2P : {parts[6]}" +
                    _mediaMetrics);
            return;
        }
        // Clearing the token makes the next state push rebuild the document instead of reusing the
        // failed one.
        if (status == "boot-error")
        {
            _loadedPlaybackToken = null;
            PlayerWaitingPanel.Visibility = Visibility.Visible;
            PlayerWaitingTitle.Text = "LE LECTEUR N’A PAS PU DÉMARRER";
            PlayerWaitingDetail.Text = "Nouvelle tentative automatique. Vérifie aussi Microsoft Edge WebView2.";
            App.WriteDiagnostic("PaddockPlayer", new InvalidOperationException("Player initialization failed; credentials omitted."));
            return;
        }
        if (status == "initialized") return; // Do not claim active P2P before a real source/mode status arrives.
        if (status == "xp-playing") { _lastPlaybackTick = Environment.TickCount64; return; }
        (string text, Brush color) = status switch
        {
            "p2p-active" => ("P2P ACTIF", Brush(86, 205, 142)),
            "p2p-ready" => ("HTTPS · P2P EN RECHERCHE", Brush(208, 166, 90)),
            "reconnecting" => ("RECONNEXION", Brush(208, 166, 90)),
            "unavailable" => ("DIRECT INDISPONIBLE", Brush(218, 66, 58)),
            "access-denied" => ("VÉRIFICATION DE L'ACCÈS", Brush(208, 166, 90)),
            "ready" => ("PRÊT · APPUIE SUR LECTURE", Brush(160, 164, 171)),
            _ => ("ORIGINE SÉCURISÉE", Brush(160, 164, 171)),
        };
        PlaybackModeText.Text = text;
        PlaybackHealthIndicator.Fill = color;
    }

    private static SolidColorBrush Brush(byte red, byte green, byte blue) =>
        new(ColorHelper.FromArgb(255, red, green, blue));

    /// <summary>
    /// Canvas resizes change the scale, so the whole outline and every marker are mapped again.
    /// </summary>
    private void OnTrackCanvasSizeChanged(object sender, SizeChangedEventArgs e) => RenderTrack();

    /// <summary>
    /// Runs every frame while the paddock is loaded, moving markers between received positions.
    /// </summary>
    private void OnTrackRendering(object? sender, object e) => RenderMarkerMotion();

    /// <summary>
    /// Streams flag changes and turns each into a visual state applied to the track badge and glow.
    /// </summary>
    private async Task WatchTrackStatusAsync(CancellationToken token)
    {
        using var call = _paddockAccess.Client.WatchEmbeddedRaceControl(new SessionRequest(), cancellationToken: token);
        await foreach (var message in call.ResponseStream.ReadAllAsync(token))
        {
            var state = RaceStateVisual.From(message.Flag);
            await EnqueueAsync(() => ApplyTrackRaceState(state));
        }
    }

    /// <summary>
    /// Colours the badge and dot with the flag colour. The badge shows only for alert states during
    /// an active session. The glow is tinted at alpha 65 on alerts and 32 otherwise, if it exists.
    /// </summary>
    private void ApplyTrackRaceState(RaceStateVisual state)
    {
        var brush = new SolidColorBrush(state.Color);
        TrackRaceStateDot.Fill = brush;
        TrackRaceStateText.Text = state.Label;
        TrackRaceStateBadge.BorderBrush = brush;
        TrackRaceStateBadge.Visibility = state.IsAlert && state.HasActiveSession
            ? Visibility.Visible : Visibility.Collapsed;
        if (_trackGlow is not null)
            _trackGlow.Stroke = new SolidColorBrush(Color.FromArgb(
                state.IsAlert ? (byte)65 : (byte)32, state.Color.R, state.Color.G, state.Color.B));
    }
    /// <summary>
    /// Draws the centreline into the three polylines once the layout has at least two points and
    /// the canvas has real size. It then moves markers to the new scale and reapplies visibility.
    /// </summary>
    private void RenderTrack()
    {
        if (_trackLayout is null || _trackLayout.Centerline.Count < 2 || TrackCanvas.ActualWidth <= 1 || TrackCanvas.ActualHeight <= 1) return;
        EnsureTrackLines();
        var points = new PointCollection();
        foreach (var point in _trackLayout.Centerline) points.Add(ToCanvasPoint(point.X, point.Y));
        // Each polyline gets its own copy of the points, so the layers can be edited apart from
        // each other.
        foreach (var line in new[] { _trackGlow!, _trackOuter!, _trackInner! })
        {
            line.Points.Clear();
            foreach (var point in points) line.Points.Add(point);
        }
        foreach (var position in _positions.Values) ApplyMarkerTarget(position);
        ApplyTrackSelection();
        TrackEmptyText.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The polylines are drawn in creation order: a wide translucent glow, a white outline, then a
    /// thin dark core, giving a bordered road look.
    /// </summary>
    private void EnsureTrackLines()
    {
        if (_trackGlow is not null) return;
        _trackGlow = CreateLine(ColorHelper.FromArgb(44, 214, 58, 50), 7);
        _trackOuter = CreateLine(ColorHelper.FromArgb(184, 255, 255, 255), 4);
        _trackInner = CreateLine(ColorHelper.FromArgb(255, 25, 30, 40), 1.5);
    }

    private Polyline CreateLine(Color color, double thickness)
    {
        var line = new Polyline
        {
            Stroke = new SolidColorBrush(color), StrokeThickness = thickness, StrokeLineJoin = PenLineJoin.Round,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, IsHitTestVisible = false,
        };
        TrackCanvas.Children.Add(line);
        return line;
    }
    /// <summary>
    /// Adds one position sample to a driver's marker. Unknown drivers and NaN or infinite
    /// coordinates are ignored. An inactive update hides the marker and drops its motion history.
    /// The first active sample after that clears the history, so the marker jumps instead of
    /// sliding from its old place.
    /// </summary>
    private void ApplyMarkerTarget(PositionUpdate update)
    {
        if (!_driverProfiles.TryGetValue(update.DriverNumber, out var driver) ||
            float.IsNaN(update.X) || float.IsNaN(update.Y) || float.IsInfinity(update.X) || float.IsInfinity(update.Y)) return;
        var marker = GetOrCreateMarker(driver);
        marker.IsPositionActive = update.IsActive;
        if (!update.IsActive)
        {
            marker.Motion.Clear();
            marker.HasPosition = false;
            return;
        }
        long now = Stopwatch.GetTimestamp();
        if (!marker.HasPosition)
        {
            marker.Motion.Clear();
            marker.HasPosition = true;
        }
        // Each sample stores the server time and the local arrival time in seconds from Stopwatch,
        // and Motion.Read works from these.
        marker.Motion.Add(update.X, update.Y, update.TimestampMs, now / (double)Stopwatch.Frequency);
        AdvanceMarker(marker, now);
    }

    /// <summary>
    /// Creates a driver's marker on first use: a 22-pixel dot in the team colour and a 30×18 code
    /// label, both clickable and carrying the car number in Tag. The dot is drawn above the label.
    /// </summary>
    private DriverMarker GetOrCreateMarker(Driver driver)
    {
        if (_trackMarkers.TryGetValue(driver.DriverNumber, out var existing)) return existing;
        var color = new SolidColorBrush(ParseTeamColor(driver.TeamColorHex));
        var dot = new Grid { Width = 22, Height = 22, Tag = driver.DriverNumber };
        dot.Children.Add(new Ellipse
        {
            Width = 13, Height = 13, Fill = color,
            Stroke = new SolidColorBrush(ColorHelper.FromArgb(225, 255, 255, 255)), StrokeThickness = 1.5,
        });
        var label = new Border
        {
            Width = 30, Height = 18, CornerRadius = new CornerRadius(4), Padding = new Thickness(2, 0, 2, 0),
            Tag = driver.DriverNumber, Background = new SolidColorBrush(ColorHelper.FromArgb(210, 7, 10, 15)),
            BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(38, 255, 255, 255)), BorderThickness = new Thickness(1),
            Child = new TextBlock
            {
                Text = driver.Code, Foreground = new SolidColorBrush(Colors.White), FontSize = 9, FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            },
        };
        ToolTipService.SetToolTip(dot, driver.FullName + " • " + driver.TeamName);
        ToolTipService.SetToolTip(label, driver.FullName + " • " + driver.TeamName);
        dot.Tapped += OnTrackMarkerTapped;
        label.Tapped += OnTrackMarkerTapped;
        TrackCanvas.Children.Add(dot);
        TrackCanvas.Children.Add(label);
        Canvas.SetZIndex(dot, 11);
        Canvas.SetZIndex(label, 10);
        // The composition visuals are kept so the render loop can place markers by setting Offset
        // directly.
        var marker = new DriverMarker(driver, dot, label, ElementCompositionPreview.GetElementVisual(dot), ElementCompositionPreview.GetElementVisual(label));
        _trackMarkers[driver.DriverNumber] = marker; return marker;
    }

    /// <summary>
    /// Per frame, moves each visible marker with a position along its motion track. Labels are
    /// placed greedily: each one takes the first offset that does not overlap a label already
    /// placed this frame.
    /// </summary>
    private void RenderMarkerMotion()
    {
        if (_trackLayout is null)
        {
            return;
        }
        long now = Stopwatch.GetTimestamp(); var occupied = new List<Rect>(_trackMarkers.Count);
        foreach (var marker in _trackMarkers.Values)
        {
            if (!marker.HasPosition || marker.DotElement.Visibility != Visibility.Visible) continue;
            AdvanceMarker(marker, now);
            // Subtracting 11, half the 22-pixel dot, centres the dot on the point.
            var point = ToCanvasPoint(marker.CurrentX, marker.CurrentY); marker.DotVisual.Offset = new Vector3((float)(point.X - 11), (float)(point.Y - 11), 0);
            var labelRect = ChooseLabel(point, occupied); occupied.Add(labelRect);
            marker.LabelVisual.Offset = new Vector3((float)labelRect.X, (float)labelRect.Y, 0);
        }
    }

    private static void AdvanceMarker(DriverMarker marker, long now)
    {
        (marker.CurrentX, marker.CurrentY) = marker.Motion.Read(now / (double)Stopwatch.Frequency);
    }

    /// <summary>
    /// Tries each label offset, clamped so the 30×18 label stays on the canvas, and keeps the first
    /// that overlaps none already placed. If all six overlap, the last candidate is used.
    /// </summary>
    private Rect ChooseLabel(Point point, List<Rect> occupied)
    {
        Rect candidate = default;
        foreach (var (dx, dy) in LabelOffsets)
        {
            candidate = new Rect(Math.Clamp(point.X + dx, 1, Math.Max(1, TrackCanvas.ActualWidth - 31)), Math.Clamp(point.Y + dy, 1, Math.Max(1, TrackCanvas.ActualHeight - 19)), 30, 18);
            if (occupied.All(other => !Overlaps(candidate, other))) break;
        }
        return candidate;
    }
    /// <summary>
    /// A marker is visible only with an active position, when the driver is not retired, and when
    /// no driver is selected or it is the selected one.
    /// </summary>
    private void ApplyTrackSelection()
    {
        var selected = _selectionCoordinator.SelectedDriverNumber;
        foreach (var (number, marker) in _trackMarkers)
        {
            var visibility = marker.IsPositionActive && !_retiredTrackDrivers.Contains(number)
                && (selected == null || selected.Value == number)
                ? Visibility.Visible : Visibility.Collapsed;
            marker.DotElement.Visibility = marker.LabelElement.Visibility = visibility;
        }
    }

    private void OnTrackMarkerTapped(object sender, TappedRoutedEventArgs e)
    {
        // Tapping the selected driver's marker clears the selection; tapping another selects it.
        if (sender is FrameworkElement { Tag: int driverNumber })
            _selectionCoordinator.Select(_selectionCoordinator.SelectedDriverNumber == driverNumber ? null : driverNumber, this);
    }

    /// <summary>
    /// Fits the layout's bounds into the canvas with an 18-pixel margin on each side, one scale for
    /// both axes, centred, and Y flipped so larger Y is higher. For bounds X 0–1000 and Y 0–500 on
    /// a 536×336 canvas, the scale is min(500/1000, 300/500) = 0.5 and the offsets are 18 and 43,
    /// so (0, 500) maps to (18, 43).
    /// </summary>
    private Point ToCanvasPoint(float x, float y)
    {
        double logicalWidth = Math.Max(0.0001, _trackLayout!.MaxX - _trackLayout.MinX);
        double logicalHeight = Math.Max(0.0001, _trackLayout.MaxY - _trackLayout.MinY);
        double scale = Math.Min(Math.Max(1, TrackCanvas.ActualWidth - 36) / logicalWidth,
            Math.Max(1, TrackCanvas.ActualHeight - 36) / logicalHeight);
        double offsetX = (TrackCanvas.ActualWidth - logicalWidth * scale) / 2;
        double offsetY = (TrackCanvas.ActualHeight - logicalHeight * scale) / 2;
        return new Point(offsetX + (x - _trackLayout.MinX) * scale, offsetY + (_trackLayout.MaxY - y) * scale);
    }
    /// <summary>
    /// Treats rectangles closer than 2 pixels as overlapping. A label at X 0–30 and another
    /// starting at X 31 overlap, because 30 + 2 &gt; 31.
    /// </summary>
    private static bool Overlaps(Rect a, Rect b) => a.Left < b.Right + 2 && a.Right + 2 > b.Left && a.Top < b.Bottom + 2 && a.Bottom + 2 > b.Top;
    /// <summary>
    /// Accepts exactly six hex digits. For example, FF8000 gives red 255, green 128, blue 0. A
    /// leading # or any other length falls back to gray.
    /// </summary>
    private static Color ParseTeamColor(string hex) => hex.Length == 6 && uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint value)
        ? ColorHelper.FromArgb(255, (byte)((value >> 16) & 255), (byte)((value >> 8) & 255), (byte)(value & 255)) : Colors.Gray;

    private void OnVipShopRequested(object? sender, EventArgs e) => ShopRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Shows the module content or the locked masks. On an actual change it starts or stops the
    /// extra-module streams. Revoking wipes all session data and the canvas, resets the session key
    /// and stops the radio, so a later grant reloads everything.
    /// </summary>
    private void ApplyVipModuleAccess(bool allowed)
    {
        PitContent.Visibility = RaceControlContent.Visibility = TrackContent.Visibility
            = allowed ? Visibility.Visible : Visibility.Collapsed;
        PitVipMask.Visibility = RaceControlVipMask.Visibility = TrackVipMask.Visibility
            = allowed ? Visibility.Collapsed : Visibility.Visible;
        // Repeated state pushes with the same permission stop here, so streams are not restarted.
        if (_vipModulesAllowed == allowed) return;
        _vipModulesAllowed = allowed;
        _vipDataLifetime?.Cancel();
        if (allowed)
        {
            var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
            _vipDataLifetime = lifetime;
            _ = LoadVipModulesAsync(lifetime);
            return;
        }

        _vipDataLifetime = null;

        _pitStops.Clear();
        _raceControl.Clear();
        _allRaceControl.Clear();
        _positions.Clear();
        _drivers.Clear();
        _trackMarkers.Clear();
        TrackCanvas.Children.Clear();
        _trackLayout = null;
        _trackGlow = _trackOuter = _trackInner = null;
        _embeddedSession.Reset();
        _driverProfiles.Clear();
        SelectedDriverPanel.DataContext = null;
        _retiredTrackDrivers.Clear();
        StopPaddockRadio();
    }

    /// <summary>
    /// Synchronizes the session once, then runs the seven continuous streams until cancelled. On
    /// exit, and if this lifetime is still the current one, access is revoked on the UI thread. So
    /// streams that all stopped for good leave the modules locked. The lifetime source is disposed
    /// either way.
    /// </summary>
    private async Task LoadVipModulesAsync(CancellationTokenSource lifetime)
    {
        CancellationToken token = lifetime.Token;
        try
        {
            await RunVipChannelAsync(SynchronizeEmbeddedSessionAsync, token);
            token.ThrowIfCancellationRequested();
            await Task.WhenAll(
                RunVipChannelAsync(WatchPositionsAsync, token, continuous: true),
                RunVipChannelAsync(WatchPitStopsAsync, token, continuous: true),
                RunVipChannelAsync(WatchTelemetryAsync, token, continuous: true),
                RunVipChannelAsync(WatchTimingAsync, token, continuous: true),
                RunVipChannelAsync(WatchRaceControlAsync, token, continuous: true),
                RunVipChannelAsync(WatchTrackStatusAsync, token, continuous: true),
                RunVipChannelAsync(RefreshEmbeddedSessionAsync, token, continuous: true));
        }
        catch (OperationCanceledException) { }
        finally
        {
            if (!DispatcherQueue.TryEnqueue(() =>
            {
                // If access was already revoked or granted again, another lifetime is current, and
                // this one only disposes itself.
                if (ReferenceEquals(_vipDataLifetime, lifetime))
                {
                    _vipDataLifetime = null;
                    ApplyVipModuleAccess(false);
                }
                lifetime.Dispose();
            })) lifetime.Dispose();
        }
    }

    /// <summary>
    /// Wraps a channel so PermissionDenied locks the modules instead of failing. Revoking cancels
    /// the token, which ends the retry loop around it.
    /// </summary>
    private Task RunVipChannelAsync(Func<CancellationToken, Task> channel,
        CancellationToken token, bool continuous = false) => RunDataChannelAsync(async ct =>
    {
        try { await channel(ct); }
        catch (RpcException exception) when (exception.StatusCode == StatusCode.PermissionDenied)
        {
            await EnqueueAsync(() => { if (!ct.IsCancellationRequested) ApplyVipModuleAccess(false); });
        }
    }, token, continuous);

    /// <summary>
    /// Finds the AppWindow for this window and styles the title buttons. It keeps the window always
    /// on top and resizable. It then restores the saved size and a visible position and saves
    /// geometry again after moves and resizes.
    /// </summary>
    private void ConfigureNativeWindow()
    { var hwnd = Win32Window.GetHwnd(this); var id = Win32Interop.GetWindowIdFromWindow(hwnd); _appWindow = AppWindow.GetFromWindowId(id);
        _appWindow.TitleBar.ButtonBackgroundColor = Colors.Transparent; _appWindow.TitleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
        _appWindow.TitleBar.ButtonForegroundColor = Colors.White; _appWindow.TitleBar.ButtonInactiveForegroundColor = ColorHelper.FromArgb(140, 255, 255, 255);
        if (_appWindow.Presenter is OverlappedPresenter presenter) { presenter.IsAlwaysOnTop = true; presenter.IsResizable = true; presenter.IsMaximizable = true; presenter.IsMinimizable = true; }
        Win32Window.EnableDwmCornerRounding(hwnd);
        // One-shot 450 ms timer. Every move or resize restarts it, so settings are saved once
        // after the window settles.
        _persistTimer = DispatcherQueue.CreateTimer(); _persistTimer.Interval = TimeSpan.FromMilliseconds(450); _persistTimer.IsRepeating = false; _persistTimer.Tick += (_, _) => PersistState();
        // A saved size below 760×500 or missing is replaced by 1100×720. Position defaults to 760,
        // 120.
        var state = _settingsStore.Load().Modules.GetValueOrDefault("PaddockDiffusion", new ModuleState { X = 760, Y = 120 }); if (state.Width >= 760 && state.Height >= 500) _appWindow.Resize(new Windows.Graphics.SizeInt32((int)state.Width, (int)state.Height)); else _appWindow.Resize(new Windows.Graphics.SizeInt32(1100, 720)); _appWindow.Move(GetVisiblePosition(state));
        _appWindow.Changed += (_, args) => { if (!args.DidPositionChange && !args.DidSizeChange) return; _persistTimer.Stop(); _persistTimer.Start(); }; }

    /// <summary>
    /// Restores a minimized window before activating it, so the window actually appears.
    /// </summary>
    public void BringToFront() { if (_appWindow?.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } presenter) presenter.Restore(); Activate(); }

    private void OnOpenControlCenter(object sender, RoutedEventArgs e) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Clamps the saved position into the work area of the display nearest the window's centre,
    /// with non-finite values replaced by defaults. For a work area 1920 wide and a 1100-pixel
    /// window, a saved X of 1500 becomes 820.
    /// </summary>
    private Windows.Graphics.PointInt32 GetVisiblePosition(ModuleState state)
    {
        if (_appWindow is null) return new Windows.Graphics.PointInt32(760, 120);
        int x = double.IsFinite(state.X) ? (int)state.X : 760;
        int y = double.IsFinite(state.Y) ? (int)state.Y : 120;
        var area = DisplayArea.GetFromPoint(new Windows.Graphics.PointInt32(x + _appWindow.Size.Width / 2, y + _appWindow.Size.Height / 2), DisplayAreaFallback.Nearest).WorkArea;
        return new Windows.Graphics.PointInt32(Math.Clamp(x, area.X, Math.Max(area.X, area.X + area.Width - _appWindow.Size.Width)),
            Math.Clamp(y, area.Y, Math.Max(area.Y, area.Y + area.Height - _appWindow.Size.Height)));
    }

    private void PersistState()
    {
        // Positions at or below −10000 are off-screen, such as the ones Windows gives minimized
        // windows, and are not saved.
        if (_appWindow is null || _appWindow.Position.X <= -10000) return;
        var settings = _settingsStore.Load();
        // Reads the whole settings file and replaces only this module's entry, so other modules'
        // entries are kept.
        settings.Modules["PaddockDiffusion"] = new ModuleState { Visible = true, X = _appWindow.Position.X, Y = _appWindow.Position.Y, Width = _appWindow.Size.Width, Height = _appWindow.Size.Height };
        _settingsStore.Save(settings);
    }

    /// <summary>
    /// Context menu that opens the control centre or asks the owner to hide this module.
    /// </summary>
    private void OnRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        var menu = new MenuFlyout();
        var open = new MenuFlyoutItem { Text = "Ouvrir le cockpit" };
        open.Click += (_, _) => ControlCenterRequested?.Invoke(this, EventArgs.Empty);
        menu.Items.Add(open);
        var close = new MenuFlyoutItem { Text = "Masquer ce module" };
        close.Click += (_, _) => ModuleVisibilityRequested?.Invoke(this, false);
        menu.Items.Add(close);
        menu.ShowAt(RootGrid);
    }
}
