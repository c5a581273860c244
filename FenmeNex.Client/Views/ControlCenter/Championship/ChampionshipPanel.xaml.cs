/*
 * Shows a ranking panel that switches between driver standings, constructor standings and an XP
 * leaderboard, all sharing one three-card podium and an empty/unavailable panel. Championship data
 * is fetched once per snapshot and rendered from memory when switching between drivers and
 * constructors. The XP leaderboard is cached until a server-given deadline; a one-second timer
 * shows the countdown and reloads the leaderboard once that deadline passes. The _isLoading flag
 * lets only one fetch run at a time, and a call made during a fetch simply returns. Each load
 * either renders its data or ends in ShowUnavailable.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using System.Collections.ObjectModel;
using System.Numerics;
using Windows.Foundation;
using FenmeNex.Contracts.Championship;
using FenmeNex.Contracts.Experience;
using FenmeNex.Contracts.Profile;

namespace FenmeNex.Client.Views.ControlCenter.Championship;

public sealed partial class ChampionshipPanel
{
    /// <summary>
    /// Records whether the around-me list or the top list is on screen, so RefreshIdentitiesAsync
    /// re-renders the right cached response.
    /// </summary>
    private bool _showingAroundMe;
    private ChampionshipService.ChampionshipServiceClient? _client;
    private ExperienceService.ExperienceServiceClient? _experienceClient;
    private ChampionshipSnapshot? _snapshot;
    private LeaderboardResponse? _experienceTop;
    private LeaderboardResponse? _experienceAroundMe;
    /// <summary>
    /// Local-clock deadline for the cached XP data, set by ScheduleNextRefresh; default means no
    /// deadline yet, which keeps the timer from reloading.
    /// </summary>
    private DateTimeOffset _experienceExpiresAt;
    /// <summary>
    /// Copy of _experienceExpiresAt taken right after an around-me fetch, so that list expires on
    /// its own deadline.
    /// </summary>
    private DateTimeOffset _experienceAroundExpiresAt;
    /// <summary>
    /// Earliest time the timer may retry after a failed load; default after a success, so it adds
    /// no delay then.
    /// </summary>
    private DateTimeOffset _experienceRetryAt;
    private readonly Microsoft.UI.Dispatching.DispatcherQueueTimer _refreshTimer;
    /// <summary>
    /// Find-me cooldown end, set ten minutes after a successful locate.
    /// </summary>
    private DateTimeOffset _findMeAvailableAt;
    private RankingMode _mode;
    private bool _isLoading;

    private enum RankingMode { Drivers, Constructors, Experience }

    public async Task RefreshIdentitiesAsync(ProfileService.ProfileServiceClient client, IReadOnlyCollection<string> changed)
    {
        // Takes both list entries and podium entries from both cached responses, because the same
        // user can appear in several places and each copy must be patched.
        var cached = new[] { _experienceTop, _experienceAroundMe }
            .Where(value => value is not null)
            .SelectMany(value => value!.Entries.Concat(value.Podium))
            .ToArray();
        // An empty changed set means refresh every cached user; otherwise only the listed ids,
        // once each.
        var ids = cached.Select(value => value.UserId).Where(id => !string.IsNullOrEmpty(id) && (changed.Count is 0 || changed.Contains(id))).Distinct().ToArray();
        if (ids.Length == 0) return;
        // Requests go out in batches of at most ten ids; for example 23 ids make batches of 10, 10
        // and 3. RPC errors are not caught here and reach the caller.
        foreach (var batch in ids.Chunk(10))
        {
            var request = new IdentityRequest();
            request.UserIds.AddRange(batch);
            var response = await client.GetIdentitiesAsync(request, deadline: DateTime.UtcNow.AddSeconds(10));
            foreach (var identity in response.Identities)
                foreach (var entry in cached.Where(entry => entry.UserId == identity.UserId))
                {
                    entry.Username = identity.Username;
                    entry.AvatarPreset = identity.AvatarPreset;
                    entry.CustomAvatarJpeg = identity.CustomAvatarJpeg;
                    entry.IsVip = identity.IsVip;
                }
        }
        // Re-renders without animation or scrolling, so only names and avatars change in place and
        // the freshness text is kept.
        var cachedResponse = _showingAroundMe ? _experienceAroundMe : _experienceTop;
        if (_mode is RankingMode.Experience && cachedResponse is not null)
            await RenderExperienceAsync(cachedResponse, false, false);
    }
    public event EventHandler<int>? SeasonChanged;
    public ObservableCollection<ChampionshipEntryViewModel> Entries { get; } = new();
    public ObservableCollection<ExperienceLeaderboardEntryViewModel> ExperienceEntries { get; } = new();

    public ChampionshipPanel()
    {
        InitializeComponent();
        // The timer runs on the UI thread's dispatcher queue, so its handler may touch controls
        // directly.
        _refreshTimer = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread().CreateTimer();
        _refreshTimer.Interval = TimeSpan.FromSeconds(1);
        _refreshTimer.Tick += async (_, _) =>
        {
            UpdateFindMeButton();
            UpdateExperienceCountdown();
            // Auto-reload needs all four: the XP mode, a visible panel, a known deadline that has
            // passed, and no pending 30-second failure backoff; without the backoff check a
            // failing server would be called every tick.
            if (_mode is RankingMode.Experience && Visibility == Visibility.Visible &&
                _experienceExpiresAt != default && DateTimeOffset.UtcNow >= _experienceExpiresAt && DateTimeOffset.UtcNow >= _experienceRetryAt)
                await LoadExperienceAsync(true);
        };
        _refreshTimer.Start();
        Loaded += (_, _) => _refreshTimer.Start();
        Unloaded += (_, _) => _refreshTimer.Stop();
    }

    public void Initialize(ChampionshipService.ChampionshipServiceClient client, ExperienceService.ExperienceServiceClient experienceClient)
    {
        _client = client;
        _experienceClient = experienceClient;
    }

    /// <summary>
    /// Only the first call fetches; later calls do nothing until a snapshot exists.
    /// </summary>
    public Task EnsureLoadedAsync() => _snapshot is null ? LoadChampionshipAsync() : Task.CompletedTask;

    private async Task LoadChampionshipAsync()
    {
        if (_client is null || _isLoading) return;
        _isLoading = true;
        SetLoading(true);

        try
        {
            _snapshot = await _client.GetCurrentStandingsAsync(new ChampionshipRequest(), deadline: DateTime.UtcNow.AddSeconds(10));
            RenderChampionship();
            // SeasonChanged is raised only after a successful fetch and render, with the season
            // number from the snapshot.
            SeasonChanged?.Invoke(this, _snapshot.Season);
        }
        catch (Grpc.Core.RpcException) { ShowUnavailable(); }
        catch (Exception ex) { App.WriteDiagnostic("Championship.Render", ex); ShowUnavailable(); }
        finally { _isLoading = false; SetLoading(false); }
    }

    /// <summary>
    /// Switching between drivers and constructors re-renders the stored snapshot without a network
    /// call.
    /// </summary>
    private void OnDriversClicked(object sender, RoutedEventArgs e) { if (_mode is RankingMode.Drivers) return; _mode = RankingMode.Drivers; RenderChampionship(); }

    private void OnConstructorsClicked(object sender, RoutedEventArgs e) { if (_mode is RankingMode.Constructors) return; _mode = RankingMode.Constructors; RenderChampionship(); }

    private async void OnExperienceClicked(object sender, RoutedEventArgs e) { if (_mode is RankingMode.Experience) return; _mode = RankingMode.Experience; await LoadExperienceAsync(false); }

    private async void OnFindMeClicked(object sender, RoutedEventArgs e)
    {
        // The cooldown is enforced here by returning early; the button itself stays enabled and is
        // only dimmed.
        if (_mode is not RankingMode.Experience || _experienceClient is null || _isLoading || DateTimeOffset.UtcNow < _findMeAvailableAt) return;
        try
        {
            _isLoading = true;
            SetLoading(true);
            // The around-me list is fetched again only when missing or past its own deadline;
            // otherwise the cached copy is shown.
            if (_experienceAroundMe is null || DateTimeOffset.UtcNow >= _experienceAroundExpiresAt)
            {
                _experienceAroundMe = await _experienceClient.GetLeaderboardAsync(new LeaderboardRequest { AroundMe = true, Limit = 50 }, deadline: DateTime.UtcNow.AddSeconds(10));
                // ScheduleNextRefresh also moves the shared _experienceExpiresAt, so the top
                // list's deadline follows this response too.
                ScheduleNextRefresh(_experienceAroundMe);
                _experienceAroundExpiresAt = _experienceExpiresAt;
            }
            // The user may have switched mode during the await; returning here skips the render
            // and the cooldown, while finally still clears the loading state.
            if (_mode is not RankingMode.Experience) return;
            await RenderExperienceAsync(_experienceAroundMe, true);
            _showingAroundMe = true;
            _findMeAvailableAt = DateTimeOffset.UtcNow.AddMinutes(10);
            UpdateFindMeButton();
        }
        catch (Grpc.Core.RpcException) { ShowUnavailable(); }
        catch (Exception ex) { App.WriteDiagnostic("Experience.Leaderboard", ex); ShowUnavailable(); }
        finally { _isLoading = false; SetLoading(false); }
    }

    private void RenderChampionship()
    {
        UpdateModeButtons();
        if (_snapshot is null) return;
        // The first three rows go to the podium cards and the rest to the list; with fewer than
        // three rows ElementAtOrDefault gives null and the card is emptied.
        var rows = _mode is RankingMode.Drivers
            ? _snapshot.Drivers.Select(ChampionshipEntryViewModel.From).ToList()
            : _snapshot.Constructors.Select(ChampionshipEntryViewModel.From).ToList();

        FirstCard.SetEntry(rows.ElementAtOrDefault(0), 1);
        SecondCard.SetEntry(rows.ElementAtOrDefault(1), 2);
        ThirdCard.SetEntry(rows.ElementAtOrDefault(2), 3);

        Entries.Clear();
        foreach (var entry in rows.Skip(3)) Entries.Add(entry);
        ExperienceEntries.Clear();
        RankingList.Visibility = rows.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        ExperienceRankingList.Visibility = Visibility.Collapsed;
        FindMeButton.Visibility = Visibility.Collapsed;
        ExperienceCountdown.Visibility = Visibility.Collapsed;
        SeasonText.Text = $"SAISON {_snapshot.Season}";
        EmptyPanel.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        var updated = DateTimeOffset.FromUnixTimeMilliseconds(_snapshot.UpdatedAtUnixMs).ToLocalTime();
        // Both texts show the snapshot's own update time in local HH:mm, worded differently when
        // the server marks the data as stale.
        FreshnessText.Text = _snapshot.IsStale ? $"Dernières données valides · {updated:HH:mm}" : $"Actualisé à {updated:HH:mm}";
        AnimateContent();
    }

    private async Task LoadExperienceAsync(bool force)
    {
        // Cleared even when the method returns early, so an identity refresh afterwards re-renders
        // the top list.
        _showingAroundMe = false;
        if (_experienceClient is null || _isLoading) return;
        // Cache hit: unless forced, an unexpired top list is rendered without a network call.
        if (!force && _experienceTop is not null && DateTimeOffset.UtcNow < _experienceExpiresAt)
        {
            await RenderExperienceAsync(_experienceTop, false);
            return;
        }
        _isLoading = true;
        SetLoading(true);
        try
        {
            _experienceTop = await _experienceClient.GetLeaderboardAsync(new LeaderboardRequest { Limit = 50 }, deadline: DateTime.UtcNow.AddSeconds(10));
            // The around-me cache is dropped whenever a new top list arrives, so the next find-me
            // fetches again.
            _experienceAroundMe = null;
            // If the deadline is invalid this throws after _experienceTop is already set; the
            // general catch logs it and sets the 30-second backoff.
            ScheduleNextRefresh(_experienceTop);
            if (_mode is RankingMode.Experience) await RenderExperienceAsync(_experienceTop, false);
        }
        catch (Grpc.Core.RpcException)
        {
            _experienceRetryAt = DateTimeOffset.UtcNow.AddSeconds(30);
            ShowUnavailable();
        }
        catch (Exception ex)
        {
            App.WriteDiagnostic("Experience.Leaderboard", ex);
            _experienceRetryAt = DateTimeOffset.UtcNow.AddSeconds(30);
            ShowUnavailable();
        }
        finally { _isLoading = false; SetLoading(false); }
    }

    /// <summary>
    /// Pass animate as false to refresh content in place: the freshness text and entrance
    /// animations are then left as they are.
    /// </summary>
    private async Task RenderExperienceAsync(LeaderboardResponse response, bool locateCurrentUser, bool animate = true)
    {
        UpdateModeButtons();
        // View models are built at the same time; Task.WhenAll keeps the input order, so index 0
        // is still first place.
        var models = await Task.WhenAll(response.Podium.Select(ExperienceLeaderboardEntryViewModel.CreateAsync));
        FirstCard.SetEntry(models.ElementAtOrDefault(0)?.ToPodiumEntry(), 1);
        SecondCard.SetEntry(models.ElementAtOrDefault(1)?.ToPodiumEntry(), 2);
        ThirdCard.SetEntry(models.ElementAtOrDefault(2)?.ToPodiumEntry(), 3);

        Entries.Clear();
        ExperienceEntries.Clear();
        // Entries ranked 1 to 3 are skipped because the podium cards already show them.
        foreach (var entry in await Task.WhenAll(response.Entries.Where(value => value.Rank > 3).Select(ExperienceLeaderboardEntryViewModel.CreateAsync)))
            ExperienceEntries.Add(entry);
        RankingList.Visibility = Visibility.Collapsed;
        ExperienceRankingList.Visibility = response.TotalUsers == 0 ? Visibility.Collapsed : Visibility.Visible;
        EmptyPanel.Visibility = response.TotalUsers == 0 ? Visibility.Visible : Visibility.Collapsed;
        FindMeButton.Visibility = Visibility.Visible;
        ExperienceCountdown.Visibility = Visibility.Visible;
        UpdateFindMeButton();
        SeasonText.Text = $"{response.TotalUsers:N0} PILOTE{(response.TotalUsers > 1 ? "S" : "")} · CLASSEMENT XP";
        UpdateExperienceCountdown();
        if (animate) FreshnessText.Text = $"XP Melralix · actualisé à {DateTime.Now:HH:mm}";
        if (animate) AnimateContent();
        if (!locateCurrentUser) return;

        // Forces a layout pass so the list has its new items before ScrollIntoView.
        UpdateLayout();
        var current = ExperienceEntries.FirstOrDefault(value => value.IsCurrentUser);
        // If the current user is not in the list but ranks 1 to 3, the matching podium card is
        // brought into view instead; for example SelfRank 2 selects SecondCard.
        if (current is not null) ExperienceRankingList.ScrollIntoView(current, ScrollIntoViewAlignment.Leading);
        else if (response.SelfRank is >= 1 and <= 3)
            (response.SelfRank == 1 ? FirstCard : response.SelfRank == 2 ? SecondCard : ThirdCard).StartBringIntoView();
    }

    private void UpdateModeButtons()
    {
        var buttons = new[] { (DriversButton, RankingMode.Drivers), (ConstructorsButton, RankingMode.Constructors), (ExperienceButton, RankingMode.Experience) };
        foreach (var (button, mode) in buttons)
        {
            var selected = _mode == mode;
            button.Background = SelectionBrush(selected);
            button.BorderBrush = SelectionBorderBrush(selected);
        }
        // Single succeeds because each mode appears exactly once in the array.
        AnimateModeButton(buttons.Single(item => item.Item2 == _mode).Item1);
    }

    private void SetLoading(bool loading)
    {
        LoadingRing.IsActive = loading;
        LoadingRing.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        // Loading hides the empty panel but never shows it again; the following render or
        // ShowUnavailable sets it.
        if (loading) EmptyPanel.Visibility = Visibility.Collapsed;
    }

    private void ScheduleNextRefresh(LeaderboardResponse response)
    {
        // The delay is taken between two server timestamps and then added to the local clock, so a
        // skewed client clock does not shift the deadline. For example next 1,000,060,000 and
        // server 1,000,000,000 give 60,000 ms, one minute from now.
        var delayMs = response.NextRefreshUnixMs - response.ServerTimeUnixMs;
        // Accepted delays lie above zero and up to four hours (14,400,000 ms); anything else, or a
        // missing server time, throws.
        if (response.ServerTimeUnixMs <= 0 || delayMs is <= 0 or > 4 * 60 * 60 * 1000)
            throw new InvalidOperationException("Échéance du classement invalide.");
        _experienceExpiresAt = DateTimeOffset.UtcNow.AddMilliseconds(delayMs);
        _experienceRetryAt = default;
    }

    private void UpdateExperienceCountdown()
    {
        // Clamped to zero once the deadline has passed. Hours use TotalHours, so 1 h 5 min 9 s
        // shows as 01:05:09.
        var remaining = _experienceExpiresAt <= DateTimeOffset.UtcNow ? TimeSpan.Zero : _experienceExpiresAt - DateTimeOffset.UtcNow;
        ExperienceCountdownText.Text = $"{(int)remaining.TotalHours:00}:{remaining.Minutes:00}:{remaining.Seconds:00}";
    }

    private void UpdateFindMeButton()
    {
        var cooldown = DateTimeOffset.UtcNow < _findMeAvailableAt;
        FindMeButton.IsEnabled = true;
        FindMeButton.Opacity = cooldown ? 0.72 : 1;
    }

    private void AnimateContent()
    {
        // The podium cards enter staggered at 0, 70 and 140 ms.
        FirstCard.AnimateEntrance(TimeSpan.Zero);
        SecondCard.AnimateEntrance(TimeSpan.FromMilliseconds(70));
        ThirdCard.AnimateEntrance(TimeSpan.FromMilliseconds(140));

        var list = _mode is RankingMode.Experience ? ExperienceRankingList : RankingList;
        // Translation must be enabled on the element before its visual's "Translation" property
        // can be animated; the active list then slides up 12 pixels over 420 ms.
        ElementCompositionPreview.SetIsTranslationEnabled(list, true);
        var visual = ElementCompositionPreview.GetElementVisual(list);
        var animation = visual.Compositor.CreateVector3KeyFrameAnimation();
        animation.InsertKeyFrame(0, new Vector3(0, 12, 0));
        animation.InsertKeyFrame(1, Vector3.Zero);
        animation.Duration = TimeSpan.FromMilliseconds(420);
        visual.StartAnimation("Translation", animation);
    }

    private void ShowUnavailable()
    {
        // Clears both lists and all podium cards, so no data from an earlier mode stays visible
        // next to the error text.
        Entries.Clear();
        ExperienceEntries.Clear();
        FirstCard.SetEntry(null, 1);
        SecondCard.SetEntry(null, 2);
        ThirdCard.SetEntry(null, 3);
        RankingList.Visibility = Visibility.Collapsed;
        ExperienceRankingList.Visibility = Visibility.Collapsed;
        EmptyText.Text = "CLASSEMENT MOMENTANÉMENT INDISPONIBLE";
        EmptyPanel.Visibility = Visibility.Visible;
        SeasonText.Text = "Les dernières données n’ont pas pu être récupérées.";
        FreshnessText.Text = "";
    }

    private static Microsoft.UI.Xaml.Media.SolidColorBrush SelectionBrush(bool selected) =>
        new(selected ? Microsoft.UI.ColorHelper.FromArgb(0x96, 0x43, 0x2F, 0x37) : Microsoft.UI.Colors.Transparent);

    private static Microsoft.UI.Xaml.Media.SolidColorBrush SelectionBorderBrush(bool selected) =>
        new(selected ? Microsoft.UI.ColorHelper.FromArgb(0xBE, 0x98, 0x52, 0x4E) : Microsoft.UI.Colors.Transparent);

    private static void AnimateModeButton(Button button)
    {
        var visual = ElementCompositionPreview.GetElementVisual(button);
        // Centering the pivot makes the brief 0.975 to 1 pulse scale from the button's middle
        // rather than its corner.
        visual.CenterPoint = new Vector3((float)button.ActualWidth / 2f, (float)button.ActualHeight / 2f, 0);
        var animation = visual.Compositor.CreateVector3KeyFrameAnimation();
        animation.InsertKeyFrame(0, new Vector3(0.975f, 0.975f, 1));
        animation.InsertKeyFrame(1, Vector3.One);
        animation.Duration = TimeSpan.FromMilliseconds(240);
        visual.StartAnimation("Scale", animation);
    }

    private void OnRowEntered(object sender, PointerRoutedEventArgs e) => AnimateRow(sender, -2, 1.008f);
    private void OnRowExited(object sender, PointerRoutedEventArgs e) => AnimateRow(sender, 0, 1);

    /// <summary>
    /// Each animation has only a final keyframe, so it starts from the current value; a row left
    /// mid-hover eases back from where it is. Entering lifts the row 2 pixels and scales it to
    /// 1.008, and leaving returns it to 0 and 1.
    /// </summary>
    private static void AnimateRow(object sender, float y, float scale)
    {
        // Senders that are not UI elements are ignored.
        if (sender is not UIElement element) return;
        ElementCompositionPreview.SetIsTranslationEnabled(element, true);
        var visual = ElementCompositionPreview.GetElementVisual(element);
        visual.CenterPoint = new Vector3(element.ActualSize.X / 2f, element.ActualSize.Y / 2f, 0);
        var translation = visual.Compositor.CreateVector3KeyFrameAnimation();
        translation.InsertKeyFrame(1, new Vector3(0, y, 0));
        translation.Duration = TimeSpan.FromMilliseconds(170);
        var scaleAnimation = visual.Compositor.CreateVector3KeyFrameAnimation();
        scaleAnimation.InsertKeyFrame(1, new Vector3(scale, scale, 1));
        scaleAnimation.Duration = TimeSpan.FromMilliseconds(170);
        visual.StartAnimation("Translation", translation);
        visual.StartAnimation("Scale", scaleAnimation);
    }
}
