/*
 * Runs the main control-center window shown after sign-in. A sidebar switches between the modules,
 * championship, shop, profile and administration pages. On the modules page the operator toggles
 * overlay modules, can type a code into the search box to reveal the Paddock Diffusion module, and
 * then launches. The constructor wires the services, passes gRPC clients to the child pages and
 * subscribes to experience and identity events. OnLoaded fills the UI from the session and saved
 * module settings, then loads the profile and access features together. Easter eggs and sanction
 * notices each drain through their own queue, one loop at a time, and Closed detaches the service
 * events attached here.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Composition;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using FenmeNex.Client.Controls;
using FenmeNex.Client.Services;
using FenmeNex.Client.Services.Experience;
using FenmeNex.Client.Views.ControlCenter.Administration;
using FenmeNex.Client.Native;
using FenmeNex.Contracts.Administration;
using FenmeNex.Contracts.Experience;
using FenmeNex.Contracts.Paddock;
using FenmeNex.Contracts.Profile;
using FenmeNex.Contracts.System;
using Google.Protobuf;
using Grpc.Core;
using System.Numerics;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;
using Windows.UI.ViewManagement;

namespace FenmeNex.Client.Views.ControlCenter;

/// <summary>
/// Presents the browser-style control center.
/// </summary>
public sealed partial class ControlCenterWindow : Window
{
    /// <summary>
    /// How long the Discord reminder stays on screen before ScheduleDiscordReminderAsync slides it
    /// out again.
    /// </summary>
    private static readonly TimeSpan ReminderDuration = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Wait after the modules page is shown before the reminder appears, so a quick page change can
    /// cancel it first.
    /// </summary>
    private static readonly TimeSpan ReminderDelay = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Horizontal nudge in pixels for each mascot frame, matched to _mascotFrames by index; both
    /// arrays must keep the same length because OnMascotAnimationTick uses one index for both.
    /// </summary>
    private static readonly double[] MascotFrameOffsets = [-2.3, 0, 2.1, 0.8];
    /// <summary>
    /// One frame every 180 ms, so the four frames make a 720 ms wave cycle that repeats while the
    /// reminder is visible.
    /// </summary>
    private readonly DispatcherTimer _mascotAnimationTimer = new() { Interval = TimeSpan.FromMilliseconds(180) };
    private readonly BitmapImage[] _mascotFrames =
    [
        new(new Uri("ms-appx:///Assets/Mascot/melralix-pitbot-wave-1.png")),
        new(new Uri("ms-appx:///Assets/Mascot/melralix-pitbot-wave-2.png")),
        new(new Uri("ms-appx:///Assets/Mascot/melralix-pitbot-wave-3.png")),
        new(new Uri("ms-appx:///Assets/Mascot/melralix-pitbot-wave-4.png"))
    ];
    /// <summary>
    /// Cancels the pending reminder delay; each schedule gets a fresh source, and
    /// CancelDiscordReminderSchedule cancels, disposes and clears it.
    /// </summary>
    private CancellationTokenSource? _discordReminderCancellation;
    /// <summary>
    /// True from ShowDiscordReminder until a hide starts. It lets a return to the modules page
    /// leave a visible reminder alone, and it lets a fade-out skip collapsing when the reminder was
    /// shown again meanwhile.
    /// </summary>
    private bool _discordReminderVisible;
    /// <summary>
    /// The show or hide storyboard currently running; it is stopped before another begins so two
    /// transitions never drive the same properties.
    /// </summary>
    private Storyboard? _reminderTransition;
    private int _mascotFrameIndex;

    /// <summary>
    /// 2 × 1024 × 1024 = 2,097,152 bytes, checked first against the file's reported size and again
    /// against the opened stream.
    /// </summary>
    private const ulong MaximumAvatarUploadBytes = 2U * 1024 * 1024;
    private const string DiscordInviteCode = "ExampleInvite";
    /// <summary>
    /// Pending eggs to present. Replay is true for previews queued by OnPreviewEasterEggs, which
    /// are shown but never acknowledged, retried or tracked in _queuedEggs.
    /// </summary>
    private readonly Queue<(string Key, bool Replay)> _eggQueue = [];
    /// <summary>
    /// Keys of unlocked eggs that are queued or on screen; HashSet.Add returning false stops the
    /// same unlock from being queued twice before it is processed.
    /// </summary>
    private readonly HashSet<string> _queuedEggs = [];
    /// <summary>
    /// Pending sanction dialogs, capped at 16 by QueueSanctionNotification, which drops the oldest
    /// entry first.
    /// </summary>
    private readonly Queue<SanctionNotification> _sanctionNotifications = [];
    private readonly GlassBackdrop _glassBackdrop = new();
    private bool _showingEgg;
    private bool _eggsClosed;
    /// <summary>
    /// Set on close so identity refreshes already posted to the dispatcher return without touching
    /// the UI.
    /// </summary>
    private bool _identityViewClosed;
    /// <summary>
    /// Whether the Paddock Diffusion card may be shown; only SetPaddockVisibility writes it, and
    /// the search filter reads it.
    /// </summary>
    private bool _paddockUnlocked;
    /// <summary>
    /// The unlock request in flight, shared so that pressing Enter and clicking launch at the same
    /// time send one server call.
    /// </summary>
    private Task<bool>? _unlockTask;
    /// <summary>
    /// Reason and expiry of the ban last notified, joined as "reason:expiry"; repeated state events
    /// for the same ban then raise no further dialogs.
    /// </summary>
    private string? _lastBanNotice;
    private bool _sanctionNotificationShowing;
    /// <summary>
    /// LoadAccessFeaturesAsync runs on load and again after identity changes, so this flag keeps
    /// the paddock events attached once.
    /// </summary>
    private bool _accessEventsAttached;
    private bool _notificationWindowClosed;
    /// <summary>
    /// Read by the reminder schedule after its delay, so the reminder does not appear after the
    /// user has left the modules page.
    /// </summary>
    private ControlPage _currentPage = ControlPage.Modules;
    private Storyboard? _profileNoticeStoryboard;
    private int _selectedAvatarPreset;
    /// <summary>
    /// Null when the server reports no username cooldown; otherwise the moment editing is allowed
    /// again.
    /// </summary>
    private DateTimeOffset? _usernameAvailableAt;
    private DateTimeOffset? _avatarAvailableAt;
    private DispatcherQueueTimer? _userStatsTimer;
    /// <summary>
    /// Stops a timer tick from starting a second status request while the previous one is still
    /// waiting.
    /// </summary>
    private bool _userStatsRunning;
    /// <summary>
    /// While true, the toggle handlers return early, so switch states set in code are not written
    /// back to the module settings.
    /// </summary>
    private bool _isInitializing;

    /// <summary>
    /// Raised when the operator launches the selected modules.
    /// </summary>
    public event EventHandler? LaunchRequested;

    /// <summary>
    /// Raised when the operator requests disconnection.
    /// </summary>
    public event EventHandler? LogoutRequested;

    private readonly AuthSessionManager _session;
    private readonly ModuleManager _modules;
    private readonly ExperienceCoordinator _experience;
    private readonly ProfileService.ProfileServiceClient _profileClient;
    private readonly AdministrationService.AdministrationServiceClient _administrationClient;
    private readonly PaddockAccessCoordinator _paddockAccess;
    private readonly SystemService.SystemServiceClient _systemClient;

    /// <summary>
    /// Initializes the Fluent control center.
    /// </summary>
    public ControlCenterWindow(
        AuthSessionManager session,
        ModuleManager modules,
        ProfileService.ProfileServiceClient profileClient,
        FenmeNex.Contracts.Championship.ChampionshipService.ChampionshipServiceClient championshipClient,
        FenmeNex.Contracts.Support.SupportService.SupportServiceClient supportClient,
        AdministrationService.AdministrationServiceClient administrationClient,
        PaddockAccessCoordinator paddockAccess,
        SystemService.SystemServiceClient systemClient,
        ExperienceCoordinator experience,
        FenmeNex.Contracts.Experience.ExperienceService.ExperienceServiceClient experienceClient)
    {
        InitializeComponent();
        WindowBrand.Apply(this);
        _session = session;
        _modules = modules;
        _experience = experience;
        // Subscribed before InitializeEasterEggs and before Current is read, so a change arriving
        // during construction is not missed; the next line detaches it on close.
        _experience.Changed += ApplyExperience;
        InitializeEasterEggs();
        Closed += (_, _) => _experience.Changed -= ApplyExperience;
        // Applies progress the coordinator already holds, so level and badges show without waiting
        // for the next Changed event.
        var cachedExperience = _experience.Current;
        if (cachedExperience is not null)
        {
            ApplyExperience(cachedExperience);
        }
        _profileClient = profileClient;
        _administrationClient = administrationClient;
        _paddockAccess = paddockAccess;
        _systemClient = systemClient;
        // The championship, support and experience clients are not stored here; only the child
        // pages that use them receive them.
        ChampionshipContent.Initialize(championshipClient, experienceClient);
        ShopContent.Initialize(supportClient);
        AdministrationContent.Initialize(administrationClient, paddockAccess);
        _glassBackdrop.SetDarkness(0.055);
        SystemBackdrop = _glassBackdrop;
        // With content extended into the title bar, ControlTitleBar becomes the drag region and
        // the caption buttons float over the backdrop.
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(ControlTitleBar);
        Title = "FenmeNex — Cockpit";
        ConfigureWindow();
        // Only creates the 15-second timer; StartUserStats in OnLoaded starts it once the UI
        // exists.
        InitializeUserStats();
        Closed += OnControlCenterClosed;
        // Detached on close, and _identityViewClosed is set so callbacks already posted to the
        // dispatcher do nothing.
        _paddockAccess.IdentitiesChanged += OnIdentitiesChanged;
        Closed += (_, _) =>
        {
            _identityViewClosed = true;
            _paddockAccess.IdentitiesChanged -= OnIdentitiesChanged;
        };
    }

    /// <summary>
    /// Gives the window a fixed 920×640 size and centres it in the work area of its display,
    /// falling back to the primary display. For a 1920×1040 work area at the origin it lands at
    /// (500, 200); Math.Max keeps the left and top edges inside the area when the area is smaller
    /// than the window.
    /// </summary>
    private void ConfigureWindow()
    {
        var handle = WindowNative.GetWindowHandle(this);
        var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(handle);
        var appWindow = AppWindow.GetFromWindowId(windowId);

        // Transparent button backgrounds let the glass backdrop show behind the caption buttons in
        // the extended title bar.
        appWindow.TitleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
        appWindow.TitleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
        appWindow.TitleBar.ButtonForegroundColor = Microsoft.UI.Colors.White;
        appWindow.TitleBar.ButtonInactiveForegroundColor = Microsoft.UI.ColorHelper.FromArgb(140, 255, 255, 255);
        Win32Window.EnableDwmCornerRounding(handle);
        appWindow.Resize(new SizeInt32(920, 640));
        var area = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Primary).WorkArea;
        appWindow.Move(new PointInt32(
            area.X + Math.Max(0, (area.Width - 920) / 2),
            area.Y + Math.Max(0, (area.Height - 640) / 2)));
    }

    /// <summary>
    /// Switches are set while _isInitializing is true, so their Toggled handlers do not call
    /// SetModuleEnabled. The flag is cleared before the status line is computed. Paddock Diffusion
    /// always starts off here; SetPaddockVisibility restores it from the saved setting once
    /// LoadAccessFeaturesAsync confirms access. The profile and the access features then load
    /// concurrently, and the method finishes when both tasks complete.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        _isInitializing = true;
        // A blank session username falls back to "Pilote", which also drives the initials, giving
        // "PI".
        var displayName = string.IsNullOrWhiteSpace(_session.Username) ? "Pilote" : _session.Username!;
        SidebarUsername.Text = displayName;
        ProfileUsername.Text = displayName;
        ProfileEmail.Text = _session.Email;
        SidebarInitials.Text = ProfileInitials.Text = GetInitials(displayName);
        StandingsSwitch.IsOn = _modules.IsModuleEnabled("Standings");
        TrackMapSwitch.IsOn = _modules.IsModuleEnabled("TrackMap");
        PitStopsSwitch.IsOn = _modules.IsModuleEnabled("PitStops");
        RaceControlSwitch.IsOn = _modules.IsModuleEnabled("RaceControl");
        PaddockDiffusionSwitch.IsOn = false;
        DiscordReminderSwitch.IsOn = DiscordReminderState.IsEnabled();
        UpdateModuleStateLabels();
        _isInitializing = false;
        UpdateModuleStatus();
        StartCockpitAnimations();
        StartUserStats();
        // The modules page is the starting page, so the Discord reminder schedule is started here
        // rather than by a navigation.
        HandleDiscordReminderPageChanged(true);
        await Task.WhenAll(
            LoadProfileAsync(),
            LoadAccessFeaturesAsync());
    }

    /// <summary>
    /// Each public module switch follows the same path: it stores the setting, refreshes its own
    /// label, then recounts the status line. It does nothing while switches are being set in code.
    /// </summary>
    private void OnStandingsToggled(object sender, bool isOn)
    {
        if (_isInitializing)
        {
            return;
        }

        _modules.SetModuleEnabled("Standings", isOn);
        UpdateModuleStateLabel(StandingsStateText, isOn);
        UpdateModuleStatus();
    }

    private void OnTrackMapToggled(object sender, bool isOn)
    {
        if (_isInitializing)
        {
            return;
        }

        _modules.SetModuleEnabled("TrackMap", isOn);
        UpdateModuleStateLabel(TrackMapStateText, isOn);
        UpdateModuleStatus();
    }

    private void OnPitStopsToggled(object sender, bool isOn)
    {
        if (_isInitializing)
        {
            return;
        }

        _modules.SetModuleEnabled("PitStops", isOn);
        UpdateModuleStateLabel(PitStopsStateText, isOn);
        UpdateModuleStatus();
    }

    private void OnRaceControlToggled(object sender, bool isOn)
    {
        if (_isInitializing)
        {
            return;
        }

        _modules.SetModuleEnabled("RaceControl", isOn);
        UpdateModuleStateLabel(RaceControlStateText, isOn);
        UpdateModuleStatus();
    }

    /// <summary>
    /// Turning Paddock Diffusion on forces the four public switches off and disables them, then
    /// shows a warning. Turning it off only re-enables them and does not switch them back on. All
    /// five labels are refreshed because other switches may have changed.
    /// </summary>
    private async void OnPaddockDiffusionToggled(object sender, bool isOn)
    {
        if (_isInitializing)
        {
            return;
        }

        _modules.SetModuleEnabled("PaddockDiffusion", isOn);
        ApplyPaddockExclusiveSelection(isOn);
        UpdateModuleStateLabels();
        UpdateModuleStatus();

        if (!isOn)
        {
            return;
        }

        await ShowPaddockExclusiveWarningAsync();
    }

    /// <summary>
    /// Saves and restores _isInitializing instead of clearing it, so a caller that already
    /// suppressed toggles keeps that state. Public switches set to off raise no per-module writes;
    /// DisablePublicModulesForPaddock updates those settings instead. When inactive, the switches
    /// are only re-enabled and their on state stays as it was.
    /// </summary>
    private void ApplyPaddockExclusiveSelection(bool isActive)
    {
        var previousInitializationState = _isInitializing;
        _isInitializing = true;
        try
        {
            if (isActive)
            {
                StandingsSwitch.IsOn = false;
                TrackMapSwitch.IsOn = false;
                PitStopsSwitch.IsOn = false;
                RaceControlSwitch.IsOn = false;
                _modules.DisablePublicModulesForPaddock();
            }

            StandingsSwitch.IsEnabled = !isActive;
            TrackMapSwitch.IsEnabled = !isActive;
            PitStopsSwitch.IsEnabled = !isActive;
            RaceControlSwitch.IsEnabled = !isActive;
        }
        finally
        {
            _isInitializing = previousInitializationState;
        }
    }

    private async Task ShowPaddockExclusiveWarningAsync()
    {
        // Without a XamlRoot the dialog has nowhere to attach, so the warning is skipped.
        if (Root.XamlRoot is null)
        {
            return;
        }

        await MelralixDialog.ShowMessageAsync(
            Root.XamlRoot,
            "Paddock Diffusion activé",
            "Paddock Diffusion regroupe déjà le classement live, la carte du circuit, les arrêts aux stands et la direction de course. Ces quatre modules séparés ont été désactivés et ne seront pas ouverts.");
    }

    private void UpdateModuleStateLabels()
    {
        UpdateModuleStateLabel(StandingsStateText, StandingsSwitch.IsOn);
        UpdateModuleStateLabel(TrackMapStateText, TrackMapSwitch.IsOn);
        UpdateModuleStateLabel(PitStopsStateText, PitStopsSwitch.IsOn);
        UpdateModuleStateLabel(RaceControlStateText, RaceControlSwitch.IsOn);
        UpdateModuleStateLabel(PaddockDiffusionStateText, PaddockDiffusionSwitch.IsOn);
    }

    /// <summary>
    /// Green text for ACTIVÉ, semi-transparent white for DÉSACTIVÉ; a new brush is made on each
    /// call.
    /// </summary>
    private static void UpdateModuleStateLabel(TextBlock label, bool isOn)
    {
        label.Text = isOn ? "ACTIVÉ" : "DÉSACTIVÉ";
        label.Foreground = new SolidColorBrush(isOn
            ? Microsoft.UI.ColorHelper.FromArgb(255, 97, 217, 149)
            : Microsoft.UI.ColorHelper.FromArgb(125, 255, 255, 255));
    }

    /// <summary>
    /// Paddock Diffusion counts only while its card is visible; when it is visible and on, the
    /// status line reports that and the other modules stay closed. Otherwise the on switches are
    /// counted. With Standings and PitStops on, the line reads "2 modules prêts à rejoindre ton
    /// bureau". With none on, an amber prompt asks for at least one module.
    /// </summary>
    private void UpdateModuleStatus()
    {
        if (PaddockDiffusionCard.Visibility == Visibility.Visible && PaddockDiffusionSwitch.IsOn)
        {
            ModuleStatusText.Text = "Paddock Diffusion prêt — les modules classiques resteront fermés";
            ModuleStatusText.Foreground = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(150, 255, 255, 255));
            return;
        }

        var activeCount = (StandingsSwitch.IsOn ? 1 : 0)
            + (TrackMapSwitch.IsOn ? 1 : 0)
            + (PitStopsSwitch.IsOn ? 1 : 0)
            + (RaceControlSwitch.IsOn ? 1 : 0)
            + (PaddockDiffusionCard.Visibility == Visibility.Visible && PaddockDiffusionSwitch.IsOn ? 1 : 0);
        ModuleStatusText.Text = activeCount <= 0
            ? "Active au moins un module pour continuer"
            : $"{activeCount} module{(activeCount > 1 ? "s" : "")} prêt{(activeCount > 1 ? "s" : "")} à rejoindre ton bureau";
        ModuleStatusText.Foreground = new SolidColorBrush(
            activeCount > 0
                ? Microsoft.UI.ColorHelper.FromArgb(150, 255, 255, 255)
                : Microsoft.UI.ColorHelper.FromArgb(220, 255, 178, 68));
    }

    /// <summary>
    /// Guards OnLaunchModules against a second click while the first is still awaiting the code
    /// check.
    /// </summary>
    private bool _launchModulesRunning;

    /// <summary>
    /// Settles whatever is typed in the search box first; a code that fails to unlock stops the
    /// launch. If no module is active, it only refreshes the status prompt. Otherwise it applies
    /// the module settings and raises LaunchRequested. The guard flag is reset in finally, so a
    /// thrown exception does not block later launches.
    /// </summary>
    private async void OnLaunchModules(object sender, RoutedEventArgs e)
    {
        if (_launchModulesRunning)
        {
            return;
        }
        _launchModulesRunning = true;
        try
        {
        if (!await SubmitModuleCodeAsync())
        {
            return;
        }

        if (!StandingsSwitch.IsOn && !TrackMapSwitch.IsOn &&
            !PitStopsSwitch.IsOn && !RaceControlSwitch.IsOn &&
            !(PaddockDiffusionCard.Visibility == Visibility.Visible && PaddockDiffusionSwitch.IsOn))
        {
            UpdateModuleStatus();
            return;
        }

        _modules.ApplyEnabledModules();
        LaunchRequested?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            _launchModulesRunning = false;
        }
    }

    private void OnLogout(object sender, RoutedEventArgs e) =>
        LogoutRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Splits on spaces, dots, hyphens and underscores. "jean-luc picard" gives JP from its first
    /// and last parts, "max" gives MA, and "a" gives A. A value made only of separators, or an
    /// empty one, has no parts and falls back to the fixed two letters.
    /// </summary>
    private static string GetInitials(string value)
    {
        var parts = value.Split([' ', '.', '-', '_'], StringSplitOptions.RemoveEmptyEntries);
        return parts.Length switch
        {
            0 => "FV",
            1 => parts[0][..Math.Min(2, parts[0].Length)].ToUpperInvariant(),
            _ => string.Concat(parts[0][0], parts[^1][0]).ToUpperInvariant()
        };
    }

    /// <summary>
    /// Honours the system animation setting. The five module cards fade and slide in 75 ms apart,
    /// so the fifth starts after 300 ms.
    /// </summary>
    private void StartCockpitAnimations()
    {
        if (!new UISettings().AnimationsEnabled)
        {
            return;
        }

        var cards = new Border[] { StandingsCard, TrackMapCard, PitStopsCard, RaceControlCard, PaddockDiffusionCard };
        for (var index = 0; index < cards.Length; index++)
        {
            AnimateCardEntrance(cards[index], TimeSpan.FromMilliseconds(index * 75));
        }
    }

    private void StartCarSweep()
    {
        ElementCompositionPreview.SetIsTranslationEnabled(PassingCar, true);
        var visual = ElementCompositionPreview.GetElementVisual(PassingCar);
        var compositor = visual.Compositor;
        var animation = compositor.CreateVector3KeyFrameAnimation();
        animation.InsertKeyFrame(0f, new Vector3(-60f, 0f, 0f));
        animation.InsertKeyFrame(0.12f, new Vector3(-60f, 0f, 0f));
        animation.InsertKeyFrame(
            0.68f,
            new Vector3(Math.Max(900, Root.ActualSize.X + 80), 0f, 0f),
            FluidEasing(compositor));
        animation.InsertKeyFrame(1f, new Vector3(Math.Max(900, Root.ActualSize.X + 80), 0f, 0f));
        animation.Duration = TimeSpan.FromSeconds(11);
        animation.IterationBehavior = AnimationIterationBehavior.Forever;
        visual.StartAnimation("Translation", animation);
    }

    private static void StartAmbientDrift(UIElement element, Vector3 travel, TimeSpan duration)
    {
        ElementCompositionPreview.SetIsTranslationEnabled(element, true);
        var visual = ElementCompositionPreview.GetElementVisual(element);
        var compositor = visual.Compositor;
        var animation = compositor.CreateVector3KeyFrameAnimation();
        var easing = FluidEasing(compositor);
        animation.InsertKeyFrame(0f, -travel * 0.35f);
        animation.InsertKeyFrame(0.5f, travel, easing);
        animation.InsertKeyFrame(1f, -travel * 0.35f, easing);
        animation.Duration = duration;
        animation.IterationBehavior = AnimationIterationBehavior.Forever;
        visual.StartAnimation("Translation", animation);
    }

    /// <summary>
    /// Translation must be enabled on the element before its composition visual's "Translation"
    /// property can be animated. The card rises from 18 px below over 520 ms while fading in over
    /// 420 ms, and both animations wait for the same delay.
    /// </summary>
    private static void AnimateCardEntrance(UIElement element, TimeSpan delay)
    {
        ElementCompositionPreview.SetIsTranslationEnabled(element, true);
        var visual = ElementCompositionPreview.GetElementVisual(element);
        var compositor = visual.Compositor;
        var easing = FluidEasing(compositor);
        var slide = compositor.CreateVector3KeyFrameAnimation();
        slide.InsertKeyFrame(0f, new Vector3(0f, 18f, 0f));
        slide.InsertKeyFrame(1f, Vector3.Zero, easing);
        slide.DelayTime = delay;
        slide.Duration = TimeSpan.FromMilliseconds(520);
        var opacity = compositor.CreateScalarKeyFrameAnimation();
        opacity.InsertKeyFrame(0f, 0f);
        opacity.InsertKeyFrame(1f, 1f, easing);
        opacity.DelayTime = delay;
        opacity.Duration = TimeSpan.FromMilliseconds(420);
        visual.StartAnimation("Translation", slide);
        visual.StartAnimation("Opacity", opacity);
    }

    /// <summary>
    /// Hovering lifts the card 4 px and grows it by 1.8 % in 180 ms; leaving returns it to rest in
    /// a slower 260 ms.
    /// </summary>
    private void OnModuleCardEntered(object sender, PointerRoutedEventArgs e)
    {
        if (sender is Border card)
        {
            AnimateCardState(card, -4f, 1.018f, 180);
        }
    }

    private void OnModuleCardExited(object sender, PointerRoutedEventArgs e)
    {
        if (sender is Border card)
        {
            AnimateCardState(card, 0f, 1f, 260);
        }
    }

    /// <summary>
    /// Each animation has only an end keyframe, so it starts from the current value, and a hover
    /// that ends midway reverses smoothly from where it stopped. The centre point is set from the
    /// card's current size so the scale grows around the middle and not the top-left corner.
    /// </summary>
    private static void AnimateCardState(UIElement element, float y, float scale, int durationMs)
    {
        if (!new UISettings().AnimationsEnabled)
        {
            return;
        }

        ElementCompositionPreview.SetIsTranslationEnabled(element, true);
        var visual = ElementCompositionPreview.GetElementVisual(element);
        visual.CenterPoint = new Vector3(element.ActualSize.X / 2f, element.ActualSize.Y / 2f, 0f);
        var compositor = visual.Compositor;
        var easing = FluidEasing(compositor);
        var translation = compositor.CreateVector3KeyFrameAnimation();
        translation.InsertKeyFrame(1f, new Vector3(0f, y, 0f), easing);
        translation.Duration = TimeSpan.FromMilliseconds(durationMs);
        var scaleAnimation = compositor.CreateVector3KeyFrameAnimation();
        scaleAnimation.InsertKeyFrame(1f, new Vector3(scale, scale, 1f), easing);
        scaleAnimation.Duration = TimeSpan.FromMilliseconds(durationMs);
        visual.StartAnimation("Translation", translation);
        visual.StartAnimation("Scale", scaleAnimation);
    }

    /// <summary>
    /// Shared cubic-bezier curve with control points (0.16, 0.82) and (0.2, 1): a fast start that
    /// settles softly at the end.
    /// </summary>
    private static CubicBezierEasingFunction FluidEasing(Compositor compositor) =>
        compositor.CreateCubicBezierEasingFunction(new Vector2(0.16f, 0.82f), new Vector2(0.2f, 1f));

    /// <summary>
    /// Picks a file and rejects anything over 2 MB from its file properties before reading it. It
    /// then reads the bytes, lets the user crop, and sends the original bytes with the crop zoom,
    /// offset and rotation. The buffer is overwritten with zeros in finally, whether the upload ran
    /// or the dialog was cancelled. Any exception, including the size error thrown by
    /// ReadFileBytesAsync, ends in the generic import notice.
    /// </summary>
    private async void OnChooseAvatar(object sender, RoutedEventArgs e)
    {
        try
        {
            var file = await PickAvatarFileAsync();
            if (file == null)
            {
                return;
            }

            var properties = await file.GetBasicPropertiesAsync();
            if (properties.Size > MaximumAvatarUploadBytes)
            {
                ShowProfileNotice("Image refusée : 2 Mo maximum.", false);
                return;
            }

            var sourceBytes = await ReadFileBytesAsync(file);
            try
            {
                var dialog = new AvatarCropDialog
                {
                    XamlRoot = Root.XamlRoot
                };
                await dialog.LoadAsync(sourceBytes);
                if (await dialog.ShowAsync() != ContentDialogResult.Primary)
                {
                    return;
                }

                await UpdateAvatarAsync(new SetAvatarRequest
                {
                    CustomImage = ByteString.CopyFrom(sourceBytes),
                    CropZoom = dialog.CropZoom,
                    CropOffsetX = dialog.CropOffsetX,
                    CropOffsetY = dialog.CropOffsetY,
                    CropRotationDegrees = dialog.CropRotationDegrees
                });
            }
            finally
            {
                CryptographicOperations.ZeroMemory(sourceBytes);
            }
        }
        catch (Exception)
        {
            ShowProfileNotice("Impossible d'importer cette image.", false);
        }
    }

    /// <summary>
    /// A desktop WinUI window must hand its handle to the picker through InitializeWithWindow
    /// before showing it. Only .png, .jpg and .jpeg files are offered.
    /// </summary>
    private async Task<StorageFile?> PickAvatarFileAsync()
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.PicturesLibrary,
            ViewMode = PickerViewMode.Thumbnail
        };
        picker.FileTypeFilter.Add(".png");
        picker.FileTypeFilter.Add(".jpg");
        picker.FileTypeFilter.Add(".jpeg");
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
        return await picker.PickSingleFileAsync();
    }

    /// <summary>
    /// Checks the opened stream's own size as well; an oversized stream throws
    /// InvalidDataException, which OnChooseAvatar turns into a notice. Because the size is at most
    /// 2 MiB, the casts to uint and int cannot overflow.
    /// </summary>
    private static async Task<byte[]> ReadFileBytesAsync(StorageFile source)
    {
        using var stream = await source.OpenReadAsync();
        if (stream.Size > MaximumAvatarUploadBytes)
        {
            throw new InvalidDataException("Avatar too large.");
        }

        using var reader = new DataReader(stream);
        await reader.LoadAsync((uint)stream.Size);
        var bytes = new byte[(int)stream.Size];
        reader.ReadBytes(bytes);
        return bytes;
    }

    /// <summary>
    /// A non-empty custom image takes precedence. It is decoded at 512 px wide, and the preset
    /// selection is reset to 0 so no preset border is highlighted. Otherwise the preset is clamped
    /// to 1–4, so a server value of 0 shows avatar-1 and 7 shows avatar-4. Once an image is set,
    /// the initials placeholders are hidden.
    /// </summary>
    private async Task ApplyAvatarAsync(ProfileResponse profile)
    {
        BitmapImage image;
        if (profile.CustomAvatarJpeg.Length > 0)
        {
            var sourceBytes = profile.CustomAvatarJpeg.ToByteArray();
            try
            {
                using var avatarStream = new InMemoryRandomAccessStream();
                using (var writer = new DataWriter(avatarStream))
                {
                    writer.WriteBytes(sourceBytes);
                    await writer.StoreAsync();
                    // Detaching the writer keeps its disposal from closing avatarStream, which is
                    // still needed for decoding.
                    writer.DetachStream();
                }
                // Writing left the stream positioned at its end; it must be rewound before
                // BitmapImage reads it.
                avatarStream.Seek(0);
                image = new BitmapImage { DecodePixelWidth = 512 };
                await image.SetSourceAsync(avatarStream);
                _selectedAvatarPreset = 0;
            }
            finally
            {
                CryptographicOperations.ZeroMemory(sourceBytes);
            }
        }
        else
        {
            _selectedAvatarPreset = Math.Clamp(profile.AvatarPreset, 1, 4);
            image = new BitmapImage(new Uri($"ms-appx:///Assets/Avatars/avatar-{_selectedAvatarPreset}.png"))
            {
                DecodePixelWidth = 512
            };
        }

        SidebarAvatarBrush.ImageSource = image;
        ProfileAvatarBrush.ImageSource = image;
        SidebarInitials.Visibility = ProfileInitials.Visibility = Visibility.Collapsed;
        UpdatePresetSelection();
    }

    /// <summary>
    /// Each preset button carries its number as a string Tag; senders that are not buttons, or tags
    /// that are not numeric, are ignored.
    /// </summary>
    private async void OnPresetAvatarClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag } || !int.TryParse(tag, out var preset))
        {
            return;
        }

        await UpdateAvatarAsync(new SetAvatarRequest { Preset = preset });
    }

    /// <summary>
    /// Shows a pending status, sends the request and applies the reply's username and cooldowns
    /// whether or not it succeeded. The avatar is redrawn only on success, from the same response.
    /// ResourceExhausted is reported as too many changes; any other RPC failure is reported as the
    /// server being unreachable.
    /// </summary>
    private async Task UpdateAvatarAsync(SetAvatarRequest request)
    {
        AvatarStatusText.Text = "Validation sécurisée de l'image…";
        try
        {
            var response = await _profileClient.SetAvatarAsync(request);
            AvatarStatusText.Text = response.Message;
            ApplyProfileMetadata(response);
            ShowProfileNotice(response.Message, response.Success);

            if (response.Success)
            {
                await ApplyAvatarAsync(response);
            }
        }
        catch (RpcException ex) when (ex.StatusCode == Grpc.Core.StatusCode.ResourceExhausted)
        {
            AvatarStatusText.Text = "Trop de modifications. Réessaie dans une minute.";
            ShowProfileNotice(AvatarStatusText.Text, false);
        }
        catch (RpcException)
        {
            AvatarStatusText.Text = "Impossible de joindre le serveur.";
            ShowProfileNotice(AvatarStatusText.Text, false);
        }
    }

    private void OnEditUsername(object sender, RoutedEventArgs e)
    {
        // Comparing a null cooldown with the current time yields false, so editing is allowed when
        // no cooldown is known.
        if (_usernameAvailableAt > DateTimeOffset.UtcNow)
        {
            ShowProfileNotice(AvailabilityText(_usernameAvailableAt, "Tu peux modifier ton pseudo maintenant.", "Tu dois encore attendre"), false);
            return;
        }
        UsernameBox.Text = UsernameDisplayText.Text;
        UsernameDisplayPanel.Visibility = Visibility.Collapsed;
        UsernameEditPanel.Visibility = Visibility.Visible;
        UsernameBox.Focus(FocusState.Programmatic);
        UsernameBox.SelectAll();
    }

    /// <summary>
    /// Enter submits and Escape cancels; marking the key handled stops the TextBox from processing
    /// it further.
    /// </summary>
    private async void OnUsernameKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            e.Handled = true;
            await UpdateUsernameAsync();
        }
        else if (e.Key == Windows.System.VirtualKey.Escape)
        {
            e.Handled = true;
            CloseUsernameEditor();
        }
    }

    private async void OnUpdateUsername(object sender, RoutedEventArgs e) =>
        await UpdateUsernameAsync();

    /// <summary>
    /// The trimmed length must be between 3 and 24, so "  ab " is rejected locally without a server
    /// call. When the server refuses and returns a cooldown, the editor closes because no change
    /// can succeed until then; other refusals leave it open for another try. On success the
    /// session, sidebar, profile header and initials take the server's spelling of the name.
    /// </summary>
    private async Task UpdateUsernameAsync()
    {
        var username = UsernameBox.Text.Trim();
        if (username.Length is < 3 or > 24)
        {
            ShowProfileNotice("Le pseudo doit contenir entre 3 et 24 caractères.", false);
            return;
        }

        try
        {
            var response = await _profileClient.SetUsernameAsync(new SetUsernameRequest { Username = username });
            ApplyProfileMetadata(response);
            ShowProfileNotice(response.Message, response.Success);
            if (!response.Success)
            {
                if (response.UsernameChangeAvailableAtUnix > 0)
                {
                    CloseUsernameEditor();
                }

                return;
            }

            _session.UpdateUsername(response.Username);
            SidebarUsername.Text = ProfileUsername.Text = response.Username;
            SidebarInitials.Text = ProfileInitials.Text = GetInitials(response.Username);
            CloseUsernameEditor();
        }
        catch (RpcException ex) when (ex.StatusCode == Grpc.Core.StatusCode.ResourceExhausted)
        {
            ShowProfileNotice("Trop de tentatives. Attends une minute avant de réessayer.", false);
        }
        catch (RpcException)
        {
            ShowProfileNotice("Impossible de joindre le serveur.", false);
        }
    }

    /// <summary>
    /// Puts the displayed name back into the box, discarding unsaved edits before the box is
    /// hidden.
    /// </summary>
    private void CloseUsernameEditor()
    {
        UsernameEditPanel.Visibility = Visibility.Collapsed;
        UsernameDisplayPanel.Visibility = Visibility.Visible;
        UsernameBox.Text = UsernameDisplayText.Text;
    }

    /// <summary>
    /// The username is applied only when the reply carries a non-blank one, so a bare error reply
    /// keeps the current name. Both cooldowns are always overwritten, and a zero or negative
    /// timestamp clears them.
    /// </summary>
    private void ApplyProfileMetadata(ProfileResponse profile)
    {
        if (!string.IsNullOrWhiteSpace(profile.Username))
        {
            UsernameBox.Text = profile.Username;
            UsernameDisplayText.Text = profile.Username;
            SidebarUsername.Text = ProfileUsername.Text = profile.Username;
            SidebarInitials.Text = ProfileInitials.Text = GetInitials(profile.Username);
            _session.UpdateUsername(profile.Username);
        }
        _usernameAvailableAt = FromUnix(profile.UsernameChangeAvailableAtUnix);
        _avatarAvailableAt = FromUnix(profile.AvatarChangeAvailableAtUnix);
        UsernameStatusText.Text = AvailabilityText(_usernameAvailableAt, "Tu peux modifier ton pseudo maintenant.", "Prochaine modification du pseudo dans");
        AvatarStatusText.Text = AvailabilityText(_avatarAvailableAt, "Tu peux changer ta photo maintenant.", "Prochain changement de photo dans");
    }

    private static DateTimeOffset? FromUnix(long value) =>
        value <= 0 ? null : DateTimeOffset.FromUnixTimeSeconds(value);

    /// <summary>
    /// Rounds the remaining wait up to the largest unit that fits. Thirty hours left is 1.25 days,
    /// shown as "2 jour(s)". Ninety minutes is shown as "2 heure(s)". Twenty seconds is 0.33
    /// minutes, rounded up to "1 minute(s)".
    /// </summary>
    private static string AvailabilityText(DateTimeOffset? availableAt, string availableMessage, string waitingPrefix)
    {
        if (availableAt is null || availableAt <= DateTimeOffset.UtcNow)
        {
            return availableMessage;
        }

        var remaining = availableAt.Value - DateTimeOffset.UtcNow;
        var value = remaining.TotalDays >= 1
            ? $"{Math.Ceiling(remaining.TotalDays)} jour(s)"
            : remaining.TotalHours >= 1
                ? $"{Math.Ceiling(remaining.TotalHours)} heure(s)"
                : $"{Math.Max(1, Math.Ceiling(remaining.TotalMinutes))} minute(s)";
        return $"{waitingPrefix} {value}.";
    }

    /// <summary>
    /// Preset n highlights border n-1; a selection of 0, used for a custom image, highlights none.
    /// </summary>
    private void UpdatePresetSelection()
    {
        Border[] presets = [Preset1Border, Preset2Border, Preset3Border, Preset4Border];
        for (var index = 0; index < presets.Length; index++)
        {
            var selected = _selectedAvatarPreset == index + 1;
            presets[index].BorderBrush = new SolidColorBrush(selected
                ? Microsoft.UI.ColorHelper.FromArgb(255, 255, 64, 54)
                : Microsoft.UI.ColorHelper.FromArgb(30, 255, 255, 255));
        }
    }

    /// <summary>
    /// A DispatcherQueue timer runs its Tick on the UI thread, so the refresh can update the stats
    /// control directly. The timer repeats every 15 seconds until the window closes.
    /// </summary>
    private void InitializeUserStats()
    {
        _userStatsTimer = DispatcherQueue.CreateTimer();
        _userStatsTimer.Interval = TimeSpan.FromSeconds(15);
        _userStatsTimer.IsRepeating = true;
        _userStatsTimer.Tick += async (_, _) => await RefreshUserStatsAsync();
        Closed += (_, _) => _userStatsTimer.Stop();
    }

    /// <summary>
    /// Fetches once immediately so the numbers appear without waiting 15 seconds for the first
    /// tick.
    /// </summary>
    private void StartUserStats()
    {
        _ = RefreshUserStatsAsync();
        _userStatsTimer!.Start();
    }

    /// <summary>
    /// Each request has a 3-second deadline; gRPC reports a missed deadline as an RpcException, so
    /// it shows dashes like any other failure. The reported client version is passed to App on
    /// every successful refresh.
    /// </summary>
    private async Task RefreshUserStatsAsync()
    {
        if (_userStatsRunning)
        {
            return;
        }

        _userStatsRunning = true;
        try
        {
            var status = await _systemClient.GetStatusAsync(new SystemStatusRequest(), deadline: DateTime.UtcNow.AddSeconds(3));
            App.AnnounceClientRelease(status.ClientVersion);
            ModuleUserStats.TotalText = CompactCountFormatter.Format(status.TotalUsers);
            ModuleUserStats.OnlineText = CompactCountFormatter.Format(status.OnlineUsers);
        }
        catch (RpcException)
        {
            ModuleUserStats.TotalText = "—";
            ModuleUserStats.OnlineText = "—";
        }
        finally
        {
            _userStatsRunning = false;
        }
    }

    /// <summary>
    /// Unlocks that are already pending go through the same handler as live events, so they are
    /// deduplicated and queued the same way. On close, the queue is cleared and the celebration
    /// stops, so no egg appears on a closed window.
    /// </summary>
    private void InitializeEasterEggs()
    {
        _experience.EasterEggUnlocked += OnEasterEggUnlocked;
        Closed += (_, _) =>
        {
            _eggsClosed = true;
            _experience.EasterEggUnlocked -= OnEasterEggUnlocked;
            EasterEggCelebration.Stop();
            _eggQueue.Clear();
        };

        var progress = _experience.Current;
        if (progress is not null)
        {
            foreach (var key in progress.PendingEasterEggs)
            {
                OnEasterEggUnlocked(key);
            }
        }
    }

    /// <summary>
    /// Ignores events after close, keys with no presentation and keys already queued. It then
    /// starts the drain without awaiting it; if a drain is already running, that loop picks up the
    /// new entry.
    /// </summary>
    private void OnEasterEggUnlocked(string key)
    {
        if (_eggsClosed || EasterEggPresentation.Find(key) is null || !_queuedEggs.Add(key))
        {
            return;
        }

        _eggQueue.Enqueue((key, false));
        _ = ShowNextEggAsync();
    }

    /// <summary>
    /// Only one drain runs at a time; overlapping calls return at once. For a real unlock, it first
    /// tries the active paddock overlay and falls back to the in-window celebration if the overlay
    /// did not show it. A shown egg is acknowledged; an egg that was not shown is handed back with
    /// RetryEggLater. Replays skip both steps. There is a 300 ms pause between eggs. On an
    /// exception the loop logs it and stops, and any remaining entries wait for the next call.
    /// </summary>
    private async Task ShowNextEggAsync()
    {
        if (_showingEgg || _eggsClosed)
        {
            return;
        }

        _showingEgg = true;
        try
        {
            while (!_eggsClosed && _eggQueue.TryDequeue(out var entry))
            {
                var paddockTask = entry.Replay ? null : _modules.ShowActivePaddockEasterEggAsync(entry.Key);
                var shown = paddockTask is not null && await paddockTask;
                if (!shown && !_eggsClosed)
                {
                    shown = await EasterEggCelebration.ShowEggAsync(entry.Key);
                }

                if (shown && !entry.Replay)
                {
                    await _experience.AcknowledgeEggAsync(entry.Key);
                }
                else if (!entry.Replay)
                {
                    _experience.RetryEggLater(entry.Key);
                }

                if (!entry.Replay)
                {
                    _queuedEggs.Remove(entry.Key);
                }

                if (!_eggsClosed)
                {
                    await Task.Delay(300);
                }
            }
        }
        catch (Exception ex)
        {
            App.WriteDiagnostic("EasterEgg.Queue", ex);
        }
        finally
        {
            _showingEgg = false;
        }
    }

    /// <summary>
    /// Queues every unlocked egg as a replay. Replays bypass _queuedEggs, so clicking twice plays
    /// the set twice.
    /// </summary>
    private void OnPreviewEasterEggs(object sender, RoutedEventArgs e)
    {
        foreach (var key in _experience.Current?.EasterEggs ?? [])
        {
            _eggQueue.Enqueue((key, true));
        }

        _ = ShowNextEggAsync();
    }

    /// <summary>
    /// With TotalXp 1500, XpInLevel 300 and XpForNextLevel 800, the level started at 1200 and the
    /// next one starts at 2000. The label reads 1,500 / 2,000 XP (separators follow the current
    /// culture), and the bar is at 37.5. A zero XpForNextLevel yields 0 instead of dividing by
    /// zero. With no rank key, the rank panel is hidden and the default grade shown in its place.
    /// </summary>
    private void ApplyExperience(ExperienceProgress progress)
    {
        SidebarEasterEggBadges.Keys = string.Join(',', progress.EasterEggs);
        ProfileEasterEggBadges.Keys = SidebarEasterEggBadges.Keys;
        ExperienceLevel.Text = $"Niveau {progress.Level}";
        var levelStartXp = progress.TotalXp - progress.XpInLevel;
        var nextLevelXp = levelStartXp + progress.XpForNextLevel;
        ExperienceAmount.Text = progress.MaximumLevel ? "MAX" : $"{progress.TotalXp:N0} / {nextLevelXp:N0} XP";
        ToolTipService.SetToolTip(ExperienceBar, progress.MaximumLevel
            ? "Niveau maximum atteint"
            : $"Niveau {progress.Level} à {levelStartXp:N0} XP → niveau {progress.Level + 1} à {nextLevelXp:N0} XP");
        ExperienceBar.Value = progress.MaximumLevel
            ? 100d
            : progress.XpForNextLevel > 0
                ? Math.Clamp(progress.XpInLevel * 100d / progress.XpForNextLevel, 0d, 100d)
                : 0d;
        ExperienceRankBadge.Source = ExperienceRankPresentation.Badge(progress.RankKey);
        ExperienceVipPanel.Visibility = progress.IsVip ? Visibility.Visible : Visibility.Collapsed;
        ExperienceRankName.Text = progress.RankName;
        ExperienceRankPanel.Visibility = string.IsNullOrEmpty(progress.RankKey) ? Visibility.Collapsed : Visibility.Visible;
        ExperienceRankName.Visibility = ExperienceRankPanel.Visibility;
        SidebarDefaultGrade.Visibility = ExperienceRankPanel.Visibility == Visibility.Visible
            ? Visibility.Collapsed
            : Visibility.Visible;
        ToolTipService.SetToolTip(ExperienceRankPanel, progress.RankName);
    }

    /// <summary>
    /// Identity events are posted to the UI thread. The team list and championship identities
    /// always refresh. The user's own profile, access and experience reload only when the list is
    /// empty or contains the current user. RPC errors and cancellations are dropped silently. Other
    /// exceptions are logged as a fixed generic exception that carries none of the original error's
    /// details.
    /// </summary>
    private void OnIdentitiesChanged(IReadOnlyCollection<string> ids)
    {
        DispatcherQueue.TryEnqueue(async () =>
        {
            if (_identityViewClosed)
            {
                return;
            }

            try
            {
                await AdministrationContent.RefreshTeamAsync();
                await ChampionshipContent.RefreshIdentitiesAsync(_profileClient, ids);
                if (ids.Count == 0 || ids.Contains(_paddockAccess.State.CurrentUserId))
                {
                    await LoadProfileAsync();
                    await LoadAccessFeaturesAsync();
                    await _experience.RefreshAsync(false);
                }
            }
            catch (RpcException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                App.WriteDiagnostic("IdentityUpdates", new InvalidOperationException("Identity refresh failed; credentials omitted."));
            }
        });
    }

    /// <summary>
    /// Filters the public cards on every keystroke. The paddock card is shown or hidden by the
    /// query only once access is unlocked; before that it stays as SetPaddockVisibility left it.
    /// </summary>
    private void OnModuleSearchChanged(object sender, TextChangedEventArgs e)
    {
        var query = ModuleSearchBox.Text.Trim();
        ModuleSearchStatus.Text = string.Empty;
        FilterPublicModules(query);
        if (_paddockUnlocked)
        {
            PaddockDiffusionCard.Visibility = Matches("paddock diffusion direct", query)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Only Enter submits; the boolean result is not needed here because UnlockModuleCodeAsync
    /// updates the search status itself.
    /// </summary>
    private async void OnModuleSearchKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != Windows.System.VirtualKey.Enter)
        {
            return;
        }

        e.Handled = true;
        await SubmitModuleCodeAsync();
    }

    /// <summary>
    /// Reports true without a server call when there is nothing to unlock: an empty box, a query
    /// matching a public card ("pneus" matches pit stops), or a query matching the already unlocked
    /// paddock card. While an unlock is running, it returns that same task instead of starting
    /// another.
    /// </summary>
    private Task<bool> SubmitModuleCodeAsync()
    {
        if (_unlockTask is { IsCompleted: false })
        {
            return _unlockTask;
        }

        var query = ModuleSearchBox.Text.Trim();
        if (query.Length == 0 || HasPublicMatch(query) ||
            (_paddockUnlocked && Matches("paddock diffusion direct", query)))
        {
            return Task.FromResult(true);
        }

        return _unlockTask = UnlockModuleCodeAsync(query);
    }

    /// <summary>
    /// The search box is disabled during the call and re-enabled in finally, even if UnlockAsync
    /// throws. A refusal shows the server's message only for a banned account; otherwise it shows
    /// the plain no-result text. On success, the search text becomes "Paddock Diffusion", which
    /// matches the paddock keywords, so the next submit returns true without another unlock. The
    /// reminder is cancelled and hidden, and the celebration is awaited before returning, so a
    /// launch that triggered the unlock waits for it.
    /// </summary>
    private async Task<bool> UnlockModuleCodeAsync(string code)
    {
        ModuleSearchBox.IsEnabled = false;
        ModuleSearchStatus.Text = "Vérification…";
        PaddockActionResponse response;
        try
        {
            response = await _paddockAccess.UnlockAsync(code);
        }
        finally
        {
            ModuleSearchBox.IsEnabled = true;
        }

        if (!response.Success)
        {
            ModuleSearchStatus.Text = response.State?.Banned == true
                ? response.Message
                : "Aucun résultat.";
            return false;
        }
        SetPaddockVisibility(true);
        _isInitializing = true;
        try
        {
            _modules.SetModuleEnabled("PaddockDiffusion", true);
            PaddockDiffusionSwitch.IsOn = true;
        }
        finally
        {
            _isInitializing = false;
        }
        ApplyPaddockExclusiveSelection(true);
        UpdateModuleStateLabels();
        UpdateModuleStatus();
        ModuleSearchBox.Text = "Paddock Diffusion";
        ModuleSearchStatus.Text = "Accès ouvert";
        CancelDiscordReminderSchedule();
        HideDiscordReminder(immediate: true);
        await PaddockUnlockCelebration.ShowCelebrationAsync();
        return true;
    }

    /// <summary>
    /// The keyword strings are matched by case-insensitive ordinal substring. "course" shows only
    /// race control; "circuit" shows only the track map. Accents are not folded, so "ecarts" does
    /// not match "écarts".
    /// </summary>
    private void FilterPublicModules(string query)
    {
        StandingsCard.Visibility = Matches("classement live positions écarts", query) ? Visibility.Visible : Visibility.Collapsed;
        TrackMapCard.Visibility = Matches("carte circuit pilotes piste", query) ? Visibility.Visible : Visibility.Collapsed;
        PitStopsCard.Visibility = Matches("arrêts stands pneus relais chronos", query) ? Visibility.Visible : Visibility.Collapsed;
        RaceControlCard.Visibility = Matches("direction course drapeaux décisions radios", query) ? Visibility.Visible : Visibility.Collapsed;
    }

    private bool HasPublicMatch(string query)
    {
        return Matches("classement live positions écarts", query)
            || Matches("carte circuit pilotes piste", query)
            || Matches("arrêts stands pneus relais chronos", query)
            || Matches("direction course drapeaux décisions radios", query);
    }

    /// <summary>
    /// A blank query matches every card, which is how clearing the search shows them all again.
    /// </summary>
    private static bool Matches(string value, string query)
    {
        return string.IsNullOrWhiteSpace(query) ||
               value.Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This is the only writer of _paddockUnlocked. Hiding turns the switch and the saved setting
    /// off. Showing restores the switch from the saved setting and does not apply the current
    /// search filter. Exclusivity is then re-applied from the switch, so losing access re-enables
    /// the public switches.
    /// </summary>
    private void SetPaddockVisibility(bool visible)
    {
        _paddockUnlocked = visible;
        PaddockDiffusionCard.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        if (!visible)
        {
            _isInitializing = true;
            PaddockDiffusionSwitch.IsOn = false;
            _modules.SetModuleEnabled("PaddockDiffusion", false);
            _isInitializing = false;
        }
        else
        {
            _isInitializing = true;
            PaddockDiffusionSwitch.IsOn = _modules.IsModuleEnabled("PaddockDiffusion");
            _isInitializing = false;
        }
        ApplyPaddockExclusiveSelection(PaddockDiffusionSwitch.IsOn);
        UpdateModuleStateLabels();
        UpdateModuleStatus();
    }

    /// <summary>
    /// State events are applied on the UI thread and ignored after close. The ban key is reset when
    /// the account is no longer banned, so a later ban with the same reason and expiry still
    /// produces a dialog.
    /// </summary>
    private void OnPaddockStateChanged(object? sender, PaddockState state)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_notificationWindowClosed)
            {
                return;
            }
            SetPaddockVisibility(state.AccessGranted);
            var noticeKey = state.BanReason + ":" + state.BanExpiresAtUnix;
            if (!state.Banned)
                _lastBanNotice = null;
            if (state.Banned && _lastBanNotice != noticeKey)
            {
                _lastBanNotice = noticeKey;
                QueueSanctionNotification(new ChatSanctionNotice
                {
                    Action = ChatModerationAction.Ban,
                    Reason = state.BanReason,
                    ExpiresAtUnix = state.BanExpiresAtUnix,
                    DurationMinutes = state.BanDurationMinutes
                });
            }
        });
    }

    /// <summary>
    /// Ban notices are skipped here because OnPaddockStateChanged raises them from state changes,
    /// so each ban produces one dialog, not two.
    /// </summary>
    private void OnSanctionReceived(object? sender, PaddockEvent value)
    {
        var notice = value.Sanction;
        if (notice == null || notice.Action == ChatModerationAction.Ban)
            return;
        DispatcherQueue.TryEnqueue(() => QueueSanctionNotification(notice));
    }

    /// <summary>
    /// Adds the notice, dropping the oldest once 16 are waiting, then drains the queue with one
    /// loop, showing dialogs one after another. When a loop is already running, the new notice is
    /// simply left for it.
    /// </summary>
    private async void QueueSanctionNotification(ChatSanctionNotice notice)
    {
        if (_notificationWindowClosed)
        {
            return;
        }

        if (_sanctionNotifications.Count >= 16)
        {
            _sanctionNotifications.Dequeue();
        }
        _sanctionNotifications.Enqueue(ChatModerationPresentation.Notification(notice));
        if (_sanctionNotificationShowing)
        {
            return;
        }

        _sanctionNotificationShowing = true;
        try
        {
            while (!_notificationWindowClosed && _sanctionNotifications.TryDequeue(out var item))
            {
                // A banned account must see the enforcement dialog even though the normal
                // module overlay is not the correct context for that workflow.
                var owner = _paddockAccess.State.Banned ? null : _modules.PaddockNotificationRoot;
                if (owner is null)
                {
                    // Activating first brings this window forward, so the dialog attached to its
                    // XamlRoot is visible to the user.
                    Activate();
                    owner = Content.XamlRoot;
                }
                await MelralixDialog.ShowMessageAsync(owner, item.Title, item.Message);
            }
        }
        finally
        {
            _sanctionNotificationShowing = false;
        }
    }

    /// <summary>
    /// When the paddock session ends, the card is hidden, the search box cleared and the window
    /// returned to the modules page, all on the UI thread.
    /// </summary>
    private void OnPaddockSessionEnded(object? sender, EventArgs e)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            SetPaddockVisibility(false);
            ModuleSearchBox.Text = string.Empty;
            ModuleSearchStatus.Text = string.Empty;
            ShowPage(ControlPage.Modules);
        });
    }

    private void OnModulesNavigation(object sender, RoutedEventArgs e) =>
        ShowPage(ControlPage.Modules);

    public void ShowModulesPage() => ShowPage(ControlPage.Modules);

    /// <summary>
    /// Lazy-loaded pages are switched first and loaded afterwards, so the page appears while its
    /// data arrives.
    /// </summary>
    public async void ShowShopPage()
    {
        ShowPage(ControlPage.Shop);
        await ShopContent.EnsureLoadedAsync();
    }

    private async void OnChampionshipNavigation(object sender, RoutedEventArgs e)
    {
        ShowPage(ControlPage.Championship);
        await ChampionshipContent.EnsureLoadedAsync();
    }

    private void OnProfileNavigation(object sender, RoutedEventArgs e) =>
        ShowPage(ControlPage.Profile);

    private async void OnAdministrationNavigation(object sender, RoutedEventArgs e)
    {
        ShowPage(ControlPage.Administration);
        await AdministrationContent.LoadAsync();
    }

    private async void OnShopNavigation(object sender, RoutedEventArgs e)
    {
        ShowPage(ControlPage.Shop);
        await ShopContent.EnsureLoadedAsync();
    }

    /// <summary>
    /// Leaving the modules page stops the unlock celebration. Every page switch also reruns the
    /// reminder logic, which cancels or hides the reminder away from the modules page and may
    /// schedule it on return.
    /// </summary>
    private void ShowPage(ControlPage page)
    {
        _currentPage = page;
        if (page != ControlPage.Modules)
        {
            PaddockUnlockCelebration.Stop();
        }
        ModulesPanel.Visibility = page == ControlPage.Modules ? Visibility.Visible : Visibility.Collapsed;
        ChampionshipContent.Visibility = page == ControlPage.Championship ? Visibility.Visible : Visibility.Collapsed;
        ShopContent.Visibility = page == ControlPage.Shop ? Visibility.Visible : Visibility.Collapsed;
        ProfilePanel.Visibility = page == ControlPage.Profile ? Visibility.Visible : Visibility.Collapsed;
        AdministrationContent.Visibility = page == ControlPage.Administration ? Visibility.Visible : Visibility.Collapsed;
        ModulesNavButton.Background = NavBrush(page == ControlPage.Modules);
        ChampionshipNavButton.Background = NavBrush(page == ControlPage.Championship);
        ShopNavButton.Background = NavBrush(page == ControlPage.Shop);
        ProfileNavButton.Background = NavBrush(page == ControlPage.Profile);
        AdministrationNavButton.Background = NavBrush(page == ControlPage.Administration);
        ModulesNavButton.BorderBrush = NavBorderBrush(page == ControlPage.Modules);
        ChampionshipNavButton.BorderBrush = NavBorderBrush(page == ControlPage.Championship);
        ShopNavButton.BorderBrush = NavBorderBrush(page == ControlPage.Shop);
        ProfileNavButton.BorderBrush = NavBorderBrush(page == ControlPage.Profile);
        AdministrationNavButton.BorderBrush = NavBorderBrush(page == ControlPage.Administration);
        HandleDiscordReminderPageChanged(page == ControlPage.Modules);
    }

    private static SolidColorBrush NavBrush(bool selected) => selected
        ? new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(229, 55, 21, 27))
        : new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(36, 8, 8, 11));

    private static SolidColorBrush NavBorderBrush(bool selected) => selected
        ? new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 255, 81, 72))
        : new SolidColorBrush(Microsoft.UI.Colors.Transparent);

    /// <summary>
    /// A new notice replaces any showing one by stopping the previous storyboard. Success is green
    /// and failure amber. The progress bar shrinks from full to empty over 4 seconds. The Completed
    /// handler checks that its storyboard is still the current one, so a replaced notice cannot
    /// hide the newer one.
    /// </summary>
    private void ShowProfileNotice(string message, bool success)
    {
        _profileNoticeStoryboard?.Stop();
        ProfileNoticeMessage.Text = message;
        ProfileNotice.Background = new SolidColorBrush(success
            ? Microsoft.UI.ColorHelper.FromArgb(238, 10, 54, 35)
            : Microsoft.UI.ColorHelper.FromArgb(238, 51, 42, 18));
        ProfileNotice.BorderBrush = new SolidColorBrush(success
            ? Microsoft.UI.ColorHelper.FromArgb(95, 64, 221, 139)
            : Microsoft.UI.ColorHelper.FromArgb(95, 255, 184, 46));
        ProfileNoticeProgress.Fill = new SolidColorBrush(success
            ? Microsoft.UI.ColorHelper.FromArgb(255, 64, 221, 139)
            : Microsoft.UI.ColorHelper.FromArgb(255, 255, 184, 46));
        ProfileNoticeIcon.Foreground = ProfileNoticeProgress.Fill;
        ProfileNoticeIcon.Glyph = success ? "\uE73E" : "\uE7BA";
        ProfileNoticeProgressScale.ScaleX = 1d;
        ProfileNotice.Visibility = Visibility.Visible;

        var animation = new DoubleAnimation
        {
            From = 1d,
            To = 0d,
            Duration = TimeSpan.FromSeconds(4),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(animation, ProfileNoticeProgressScale);
        Storyboard.SetTargetProperty(animation, nameof(ScaleTransform.ScaleX));

        var storyboard = new Storyboard();
        storyboard.Children.Add(animation);
        storyboard.Completed += (_, _) =>
        {
            if (_profileNoticeStoryboard == storyboard)
            {
                ProfileNotice.Visibility = Visibility.Collapsed;
                _profileNoticeStoryboard = null;
            }
        };
        _profileNoticeStoryboard = storyboard;
        storyboard.Begin();
    }

    /// <summary>
    /// Clearing the field as well as stopping means no pending Completed callback can match and act
    /// on the notice again.
    /// </summary>
    private void OnCloseProfileNotice(object sender, RoutedEventArgs e)
    {
        _profileNoticeStoryboard?.Stop();
        _profileNoticeStoryboard = null;
        ProfileNotice.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The avatar is applied before the metadata, and ApplyProfileMetadata then replaces the
    /// loading text in AvatarStatusText with the photo-cooldown message. An unsuccessful reply
    /// leaves the server's message in place.
    /// </summary>
    private async Task LoadProfileAsync()
    {
        AvatarStatusText.Text = "Chargement du profil…";
        try
        {
            var response = await _profileClient.GetProfileAsync(new GetProfileRequest());
            if (!response.Success)
            {
                AvatarStatusText.Text = response.Message;
                return;
            }

            await ApplyAvatarAsync(response);
            ApplyProfileMetadata(response);
        }
        catch (RpcException)
        {
            AvatarStatusText.Text = "Profil momentanément indisponible";
        }
    }

    /// <summary>
    /// Attaches the paddock events once and detaches them on close. The administration button
    /// appears only when the loaded access grants broadcast management, and stays hidden when no
    /// access is returned. The latest paddock state then decides whether the Paddock Diffusion card
    /// is available.
    /// </summary>
    private async Task LoadAccessFeaturesAsync()
    {
        if (!_accessEventsAttached)
        {
            _accessEventsAttached = true;
            _paddockAccess.StateChanged += OnPaddockStateChanged;
            _paddockAccess.SessionEnded += OnPaddockSessionEnded;
            _paddockAccess.EventReceived += OnSanctionReceived;
            Closed += (_, _) =>
            {
                _notificationWindowClosed = true;
                _paddockAccess.StateChanged -= OnPaddockStateChanged;
                _paddockAccess.SessionEnded -= OnPaddockSessionEnded;
                _paddockAccess.EventReceived -= OnSanctionReceived;
                _sanctionNotifications.Clear();
            };
        }

        var access = await AdministrationContent.LoadAsync();
        AdministrationNavButton.Visibility = access?.CanManageBroadcasts == true
            ? Visibility.Visible
            : Visibility.Collapsed;

        var state = await _paddockAccess.RefreshAsync();
        SetPaddockVisibility(state.AccessGranted);
    }

    /// <summary>
    /// Stops the pending reminder delay and the mascot timer, so neither touches the window after
    /// it closes.
    /// </summary>
    private void OnControlCenterClosed(object sender, WindowEventArgs args)
    {
        CancelDiscordReminderSchedule();
        StopMascotAnimation();
    }

    /// <summary>
    /// A reminder already visible on the modules page is left to finish. In every other case the
    /// pending schedule is cancelled. The reminder is hidden away from the modules page or when
    /// disabled, and a new one is scheduled only if DiscordReminderState allows showing it now.
    /// </summary>
    private void HandleDiscordReminderPageChanged(bool isModulesPage)
    {
        if (isModulesPage && _discordReminderVisible)
        {
            return;
        }
        CancelDiscordReminderSchedule();
        if (!isModulesPage || !DiscordReminderState.IsEnabled())
        {
            HideDiscordReminder(immediate: true);
            return;
        }

        if (_discordReminderVisible || !DiscordReminderState.CanShowNow())
        {
            return;
        }

        _discordReminderCancellation = new CancellationTokenSource();
        _ = ScheduleDiscordReminderAsync(_discordReminderCancellation.Token);
    }

    /// <summary>
    /// The page and settings are checked again after the delay because either may change during it.
    /// The show is recorded before the reminder appears, and it slides out after five seconds.
    /// Cancellation during either delay ends the method silently.
    /// </summary>
    private async Task ScheduleDiscordReminderAsync(CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(ReminderDelay, cancellationToken);
            if (_currentPage != ControlPage.Modules || !DiscordReminderState.IsEnabled() || !DiscordReminderState.CanShowNow())
            {
                return;
            }

            DiscordReminderState.MarkShownNow();
            ShowDiscordReminder();
            await Task.Delay(ReminderDuration, cancellationToken);
            HideDiscordReminder(immediate: false);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Fades in over 420 ms while rising 230 px with an ease-out over 650 ms, and starts the mascot
    /// wave alongside.
    /// </summary>
    private void ShowDiscordReminder()
    {
        _reminderTransition?.Stop();
        _discordReminderVisible = true;
        DiscordReminder.Visibility = Visibility.Visible;

        var transition = new Storyboard();
        AddAnimation(transition, DiscordReminder, nameof(Canvas.Opacity), 0, 1, 420);
        AddAnimation(transition, DiscordReminderTransform, nameof(CompositeTransform.TranslateY), 230, 0, 650, 
            new CubicEase { EasingMode = EasingMode.EaseOut });
        _reminderTransition = transition;
        transition.Begin();
        StartMascotAnimation();
    }

    /// <summary>
    /// Returns when neither the flag nor the visibility shows the reminder. The immediate path
    /// collapses it and resets its opacity at once. The animated path fades out over 300 ms and
    /// drops 230 px over 340 ms, collapsing only if it was not shown again meanwhile.
    /// </summary>
    private void HideDiscordReminder(bool immediate)
    {
        if (!_discordReminderVisible && DiscordReminder.Visibility != Visibility.Visible)
        {
            return;
        }

        _discordReminderVisible = false;
        _reminderTransition?.Stop();
        StopMascotAnimation();
        if (immediate)
        {
            DiscordReminder.Visibility = Visibility.Collapsed;
            DiscordReminder.Opacity = 0;
            return;
        }

        var transition = new Storyboard();
        AddAnimation(transition, DiscordReminder, nameof(Canvas.Opacity), 1, 0, 300);
        AddAnimation(transition, DiscordReminderTransform, nameof(CompositeTransform.TranslateY), 0, 230, 340, 
            new CubicEase { EasingMode = EasingMode.EaseIn });
        transition.Completed += (_, _) =>
        {
            if (!_discordReminderVisible)
            {
                DiscordReminder.Visibility = Visibility.Collapsed;
            }
        };
        _reminderTransition = transition;
        transition.Begin();
    }

    private async void OnDiscordReminderClicked(object sender, RoutedEventArgs e)
    {
        CancelDiscordReminderSchedule();
        HideDiscordReminder(immediate: false);
        var discordUri = new Uri($"discord://-/invite/{DiscordInviteCode}");
        if (!await Windows.System.Launcher.LaunchUriAsync(discordUri))
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri($"https://discord.gg/{DiscordInviteCode}"));
        }
    }

    /// <summary>
    /// Saves the choice, then either hides the reminder at once or reruns the normal scheduling for
    /// the current page.
    /// </summary>
    private void OnDiscordReminderToggled(object? sender, bool isOn)
    {
        if (_isInitializing)
        {
            return;
        }

        DiscordReminderState.SetEnabled(isOn);
        CancelDiscordReminderSchedule();
        if (!isOn)
        {
            HideDiscordReminder(immediate: true);
            return;
        }

        HandleDiscordReminderPageChanged(_currentPage == ControlPage.Modules);
    }

    /// <summary>
    /// The handler is removed before being added, so repeated starts never attach it twice; frame 0
    /// is shown right away, before the first tick.
    /// </summary>
    private void StartMascotAnimation()
    {
        _mascotAnimationTimer.Stop();
        _mascotFrameIndex = 0;
        DiscordMascot.Source = _mascotFrames[0];
        DiscordMascotTransform.TranslateX = MascotFrameOffsets[0];
        _mascotAnimationTimer.Tick -= OnMascotAnimationTick;
        _mascotAnimationTimer.Tick += OnMascotAnimationTick;
        _mascotAnimationTimer.Start();
    }

    /// <summary>
    /// Wraps around the frames: from index 3, (3 + 1) % 4 gives 0, which brings back the first
    /// image and its -2.3 px offset.
    /// </summary>
    private void OnMascotAnimationTick(object? sender, object e)
    {
        _mascotFrameIndex = (_mascotFrameIndex + 1) % _mascotFrames.Length;
        DiscordMascot.Source = _mascotFrames[_mascotFrameIndex];
        DiscordMascotTransform.TranslateX = MascotFrameOffsets[_mascotFrameIndex];
    }

    private void StopMascotAnimation()
    {
        _mascotAnimationTimer.Stop();
        _mascotAnimationTimer.Tick -= OnMascotAnimationTick;
    }

    /// <summary>
    /// Adds a From/To double animation for one property to the storyboard; the easing is optional
    /// and defaults to linear.
    /// </summary>
    private static void AddAnimation(
        Storyboard storyboard,
        DependencyObject target,
        string property,
        double from,
        double to,
        int milliseconds,
        EasingFunctionBase? easing = null)
    {
        var animation = new DoubleAnimation
        {
            From = from,
            To = to,
            Duration = TimeSpan.FromMilliseconds(milliseconds),
            EasingFunction = easing
        };
        Storyboard.SetTarget(animation, target);
        Storyboard.SetTargetProperty(animation, property);
        storyboard.Children.Add(animation);
    }

    /// <summary>
    /// Cancelling makes the pending Task.Delay throw, which ends ScheduleDiscordReminderAsync
    /// quietly; clearing the field lets the next schedule create a fresh source.
    /// </summary>
    private void CancelDiscordReminderSchedule()
    {
        _discordReminderCancellation?.Cancel();
        _discordReminderCancellation?.Dispose();
        _discordReminderCancellation = null;
    }

    private enum ControlPage
    {
        Modules,
        Championship,
        Shop,
        Profile,
        Administration
    }
}
