/*
 * A WinUI control that shows the current prediction from a paddock coordinator. A viewer can stake
 * XP on it, and a manager can create, lock, cancel or settle it. Subscribe and Unsubscribe tie
 * event handlers and a cancellation source to the control being loaded and visible. Snapshots come
 * in three ways: RefreshAsync pulls them through RunAsync, coordinator events push them, and a
 * manager-only watch stream pushes them too; every path ends in Apply. Apply drops snapshots that
 * are older by creation time or revision, then redraws. _busy lets only one RPC run at a time, and
 * _lifetime identifies the current subscription so results from an ended one are discarded.
 */
using System;
using System.Linq;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Paddock;
using Grpc.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenmeNex.Client.Controls;

public sealed partial class PredictionPanel : UserControl
{
    PaddockAccessCoordinator _paddock;
    PredictionSnapshot _snapshot;
    /// <summary>
    /// _rendering silences the choice and slider handlers while Apply rebuilds the controls, and
    /// _confirming keeps every button disabled while the create dialog is open.
    /// </summary>
    bool _manager, _busy, _rendering, _subscribed, _confirming;
    /// <summary>
    /// _snapshotReadAt is when the last RPC result was applied; _nextReadAttemptAt throttles reads
    /// to one every 5 seconds.
    /// </summary>
    DateTimeOffset _snapshotReadAt, _nextReadAttemptAt;
    /// <summary>
    /// One source per subscription, cancelled on Unsubscribe; RunAsync compares it by reference to
    /// tell whether its subscription is still current.
    /// </summary>
    System.Threading.CancellationTokenSource _lifetime;
    public PredictionPanel()
    {
        InitializeComponent();
        Loaded += (_, _) => Subscribe();
        Unloaded += (_, _) => Unsubscribe();
        // Hiding the panel while it stays loaded still detaches handlers and stops the watch
        // stream.
        RegisterPropertyChangedCallback(VisibilityProperty, (_, _) =>
        {
            if (Visibility == Visibility.Visible && IsLoaded) Subscribe(); else Unsubscribe();
        });
    }
    public void Initialize(PaddockAccessCoordinator paddock, bool manager)
    {
        // A new coordinator first detaches from the old one and drops its snapshot, so the
        // staleness checks in Apply never compare against another paddock's prediction.
        if (!ReferenceEquals(_paddock, paddock)) { Unsubscribe(); _paddock = paddock; _snapshot = null; }
        _manager = manager;
        ManagementPanel.Visibility = manager ? Visibility.Visible : Visibility.Collapsed;
        if (IsLoaded) Subscribe();
    }

    void Subscribe()
    {
        // Loaded, visibility changes and Initialize can all call this, so the flag prevents
        // attaching handlers twice.
        if (_paddock is null || _subscribed || Visibility != Visibility.Visible) return;
        _subscribed = true;
        _lifetime = new System.Threading.CancellationTokenSource();
        _paddock.EventReceived += OnEvent;
        _paddock.Reconnected += OnReconnect;
        _paddock.StateChanged += OnState;
        _paddock.AccountExperienceChanged += OnAccountExperience;
        // Not forced, so quickly toggling visibility does not re-read a snapshot younger than 30
        // seconds.
        _ = RefreshAsync(force: false);
        if (_manager) _ = WatchManagementAsync(_lifetime.Token);
    }
    void Unsubscribe()
    {
        if (!_subscribed || _paddock is null) return;
        _paddock.EventReceived -= OnEvent;
        _paddock.Reconnected -= OnReconnect;
        _paddock.StateChanged -= OnState;
        _paddock.AccountExperienceChanged -= OnAccountExperience;
        // Cancelling stops the watch loop, pending RPCs and any settlement delay tied to this
        // lifetime.
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        _subscribed = false;
    }
    /// <summary>
    /// Forced refresh, since events may have been missed while disconnected.
    /// </summary>
    void OnReconnect(object _, EventArgs __) => DispatcherQueue.TryEnqueue(() => _ = RefreshAsync());
    void OnAccountExperience(int xp, bool vip)
    {
        if (_snapshot is null || !_subscribed) return;
        // The clone keeps Id and Revision, so Apply accepts it as the same, not older, snapshot.
        var updated = _snapshot.Clone();
        updated.AvailableXp = xp;
        updated.IsVip = vip;
        Apply(updated);
    }
    /// <summary>
    /// Reconnect loop for managers. The wait after a failure or a stream end is 2^failures seconds,
    /// with the exponent capped at 5 and the wait at 30: 2, 4, 8, 16, then 30 seconds. A stream
    /// that delivered items resets the count, so it reconnects after 2 seconds.
    /// </summary>
    async System.Threading.Tasks.Task WatchManagementAsync(System.Threading.CancellationToken ct)
    {
        var failures = 0;
        while (!ct.IsCancellationRequested)
        {
            try
            {
                using var stream = _paddock.Client.WatchPredictions(new PredictionQuery(), cancellationToken: ct);
                await foreach (var snapshot in stream.ResponseStream.ReadAllAsync(ct))
                {
                    if (ct.IsCancellationRequested) break;
                    failures = 0;
                    // Routed through OnEvent so streamed snapshots get the same merge and
                    // staleness rules as coordinator events.
                    OnEvent(this, new PaddockEvent { Type = PaddockEventType.PredictionUpdated, Prediction = snapshot });
                }
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.PermissionDenied || ex.StatusCode == StatusCode.Unauthenticated)
            {
                // Permission errors end the loop for good; only a new subscription restarts it.
                DispatcherQueue.TryEnqueue(() => { SetButtons(false); NoticeText.Text = "Accès régie refusé."; });
                break;
            }
            catch (RpcException) { }
            catch (OperationCanceledException) { break; }
            try { await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(Math.Min(30, Math.Pow(2, Math.Min(++failures, 5)))), ct); }
            catch (OperationCanceledException) { break; }
        }
    }
    /// <summary>
    /// If a session becomes active before anything was loaded, a throttled read fetches the current
    /// prediction.
    /// </summary>
    void OnState(object _, PaddockState state) => DispatcherQueue.TryEnqueue(() =>
    {
        CreateButton.IsEnabled = state.SessionActive && state.CanModerate && !_busy;
        if (state.SessionActive && _snapshot is null) _ = RefreshAsync(false);
    });
    void OnEvent(object _, PaddockEvent e) => DispatcherQueue.TryEnqueue(() =>
    {
        // The callback may have been queued before Unsubscribe ran.
        if (!_subscribed) return;
        if (e.Type == PaddockEventType.PredictionSessionEnded)
        {
            _snapshot = null;
            TitleText.Text = "Séance terminée · les mises en cours ont été remboursées.";
            StakePanel.Visibility = ResolvePanel.Visibility = Visibility.Collapsed;
            return;
        }
        if (e.Prediction is not { } snapshot) return;
        // An incoming prediction created earlier than the held one is stale; an empty Id (no
        // prediction) skips this check.
        if (!string.IsNullOrEmpty(snapshot.Id) && _snapshot is not null && snapshot.CreatedAtUnixMs < _snapshot.CreatedAtUnixMs) return;
        if (_snapshot?.Id == snapshot.Id && _snapshot.Revision > snapshot.Revision) return;
        var samePrediction = _snapshot?.Id == snapshot.Id;
        var merged = snapshot.Clone();
        // For the same prediction, the held stake, choice and payout replace the incoming values,
        // so event data cannot erase them.
        if (samePrediction) { merged.MyChoice = _snapshot.MyChoice; merged.MyStake = _snapshot.MyStake; merged.MyPayout = _snapshot.MyPayout; }
        // Balance and VIP state always come from the held snapshot (0 and false if none);
        // OnAccountExperience is what updates them.
        merged.AvailableXp = _snapshot?.AvailableXp ?? 0;
        merged.IsVip = _snapshot?.IsVip ?? false;
        var resolved = merged.Status is PredictionStatus.Settled or PredictionStatus.Refunded;
        Apply(merged);
        // When a prediction the user staked on resolves, a delayed pull fetches their payout.
        if (resolved && merged.MyStake > 0) _ = RefreshSettlementAsync();
    });
    async System.Threading.Tasks.Task RefreshSettlementAsync()
    {
        // Without a lifetime, an already-cancelled token makes the delay throw at once, and the
        // catch swallows it.
        var ct = _lifetime?.Token ?? new System.Threading.CancellationToken(true);
        // Random.Next excludes its upper bound, so the reads are spread over 100 to 1999 ms.
        try { await System.Threading.Tasks.Task.Delay(System.Random.Shared.Next(100, 2000), ct); await RefreshAsync(); } catch (OperationCanceledException) { }
    }
    /// <summary>
    /// A non-forced call is skipped within 5 s of the last attempt, or when a snapshot is held that
    /// was read under 30 s ago. For example, a snapshot read 12 s earlier suppresses the read
    /// entirely.
    /// </summary>
    async System.Threading.Tasks.Task RefreshAsync(bool force = true)
    {
        if (_paddock is null || _busy || !_subscribed) return;
        if (!force && (DateTimeOffset.UtcNow < _nextReadAttemptAt ||
            (_snapshot is not null && DateTimeOffset.UtcNow - _snapshotReadAt < TimeSpan.FromSeconds(30)))) return;
        // Set even for forced reads; OnReload checks the same time.
        _nextReadAttemptAt = DateTimeOffset.UtcNow.AddSeconds(5);
        if (_snapshot is null) TitleText.Text = "Chargement des paris…";
        // _subscribed being true implies _lifetime was created in Subscribe.
        await RunAsync(() => _paddock.Client.GetPredictionAsync(new PredictionQuery(), deadline: DateTime.UtcNow.AddSeconds(10), cancellationToken: _lifetime.Token).ResponseAsync);
    }
    /// <summary>
    /// Runs one RPC at a time, applies its snapshot and reports true only when the result was
    /// shown. A call made while busy returns false without running.
    /// </summary>
    async System.Threading.Tasks.Task<bool> RunAsync(Func<System.Threading.Tasks.Task<PredictionSnapshot>> call)
    {
        if (_busy || !_subscribed) return false;
        var owner = _lifetime;
        _busy = true;
        SetButtons(false);
        try
        {
            var snapshot = await call();
            // The subscription ended or was replaced during the await, so the result belongs to an
            // old lifetime and is dropped.
            if (!_subscribed || !ReferenceEquals(_lifetime, owner)) return false;
            Apply(snapshot);
            NoticeText.Text = "";
            _snapshotReadAt = DateTimeOffset.UtcNow;
            ReloadButton.Visibility = Visibility.Collapsed;
            return true;
        }
        catch (RpcException ex)
        {
            if (_subscribed && ReferenceEquals(_lifetime, owner))
            {
                // Rate limiting is recognised by status code or by "429" in the detail; any other
                // error shows the server's detail text.
                NoticeText.Text = ex.StatusCode == StatusCode.ResourceExhausted || ex.Status.Detail.Contains("429", StringComparison.Ordinal)
                    ? "Trop de demandes. Patiente un instant, puis réessaie." : ex.Status.Detail;
                ReloadButton.Visibility = Visibility.Visible;
                if (_snapshot is null) TitleText.Text = "Paris temporairement indisponibles.";
            }
            return false;
        }
        catch (OperationCanceledException) { return false; }
        finally
        {
            _busy = false;
            // If the lifetime changed mid-call, the new subscription's own refresh was skipped
            // because _busy was set, so it is issued here once _busy is clear.
            if (_subscribed) { SetButtons(true); if (!ReferenceEquals(_lifetime, owner)) _ = RefreshAsync(); }
        }
    }
    void Apply(PredictionSnapshot snapshot)
    {
        // Repeated here because RunAsync results do not pass through OnEvent.
        if (!string.IsNullOrEmpty(snapshot.Id) && _snapshot is not null && snapshot.CreatedAtUnixMs < _snapshot.CreatedAtUnixMs) return;
        if (_snapshot?.Id == snapshot.Id && _snapshot.Revision > snapshot.Revision) return;
        // Combo items are rebuilt only when the prediction changes, so user selections survive
        // revision updates.
        var switchedPrediction = _snapshot?.Id != snapshot.Id;
        _snapshot = snapshot;
        _rendering = true;
        TitleText.Text = string.IsNullOrEmpty(snapshot.Id) ? "Aucun pari pour le moment." : snapshot.Title;
        StatusText.Text = string.IsNullOrEmpty(snapshot.Id) ? "" : snapshot.Status switch
        {
            PredictionStatus.Open => "MISES OUVERTES",
            PredictionStatus.Locked => "MISES FERMÉES",
            PredictionStatus.Settled => "TERMINÉ",
            _ => "REMBOURSÉ"
        };
        PoolText.Text = string.IsNullOrEmpty(snapshot.Id) ? "" : $"{snapshot.Participants} participants · {snapshot.Pool:N0} XP en jeu";
        Statistics.Children.Clear();
        if (switchedPrediction)
        {
            ChoiceBox.Items.Clear();
            WinnerBox.Items.Clear();
            ChoiceBox.SelectedIndex = WinnerBox.SelectedIndex = -1;
        }
        foreach (var choice in snapshot.Choices)
        {
            if (switchedPrediction)
            {
                ChoiceBox.Items.Add(new ComboBoxItem { Content = choice.Label, Tag = choice.Id });
                WinnerBox.Items.Add(new ComboBoxItem { Content = choice.Label, Tag = choice.Id });
            }
            // Share of participants, 0 when nobody has bet; for example 3 of 12 gives 25%.
            var share = snapshot.Participants == 0 ? 0 : 100.0 * choice.Participants / snapshot.Participants;
            var row = new StackPanel { Spacing = 4 };
            row.Children.Add(new TextBlock { Text = $"{(choice.Id == snapshot.WinningChoice ? "✓ " : "")}{choice.Label} · {share:0}% · {choice.Pool:N0} XP", FontSize = 12, TextWrapping = TextWrapping.Wrap });
            row.Children.Add(new ProgressBar { Minimum = 0, Maximum = 100, Value = share, Height = 4 });
            Statistics.Children.Add(row);
        }
        var inProgress = !string.IsNullOrEmpty(snapshot.Id) && snapshot.Status is PredictionStatus.Open or PredictionStatus.Locked;
        // The stake panel shows only to non-managers on an open prediction they have not staked
        // on, with some XP available.
        StakePanel.Visibility = !_manager && inProgress && snapshot.Status == PredictionStatus.Open &&
            snapshot.MyStake == 0 && snapshot.AvailableXp > 0 ? Visibility.Visible : Visibility.Collapsed;
        CreatePanel.Visibility = _manager && !inProgress ? Visibility.Visible : Visibility.Collapsed;
        ResolvePanel.Visibility = _manager && inProgress ? Visibility.Visible : Visibility.Collapsed;
        // Maximum is at least 2 so the slider keeps a valid range at 0 or 1 XP, where it is
        // disabled and held at 1.
        StakeSlider.Maximum = Math.Max(2, snapshot.AvailableXp);
        StakeSlider.IsEnabled = snapshot.AvailableXp > 1;
        if (snapshot.AvailableXp <= 1) StakeSlider.Value = 1;
        StakeSlider.Value = Math.Clamp(StakeSlider.Value, 1, StakeSlider.Maximum);
        PersonalText.Text = snapshot.MyStake > 0
            ? (snapshot.Status is PredictionStatus.Settled or PredictionStatus.Refunded
                ? $"Mise : {snapshot.MyStake} XP · Crédit reçu : {snapshot.MyPayout} XP · Solde : {snapshot.AvailableXp} XP"
                : $"Ta mise de {snapshot.MyStake} XP est enregistrée. Elle ne peut plus être modifiée.")
            : (!_manager && inProgress && snapshot.AvailableXp == 0 ? "Il te faut au moins 1 XP disponible pour participer." : "");
        _rendering = false;
        UpdateEstimate();
        SetButtons(!_busy);
    }
    void SetButtons(bool enabled)
    {
        enabled &= !_confirming;
        StakeButton.IsEnabled = enabled && ChoiceBox.SelectedItem is not null;
        // CanModerate is read only when the first operand is true, which already means _paddock is
        // non-null.
        CreateButton.IsEnabled = enabled && (_paddock?.State.SessionActive ?? false) && _paddock.State.CanModerate;
        CloseButton.IsEnabled = enabled && _snapshot?.Status == PredictionStatus.Open;
        SettleButton.IsEnabled = CancelButton.IsEnabled = enabled;
    }
    void OnChoiceChanged(object _, SelectionChangedEventArgs __) { if (!_rendering) { UpdateEstimate(); SetButtons(!_busy); } }
    void OnStakeChanged(object _, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs __)
    {
        // The slider's value event can fire while XAML is still loading, before the other named
        // elements are assigned.
        if (!_rendering && StakeText is not null && EstimateText is not null && ChoiceBox is not null) UpdateEstimate();
    }
    /// <summary>
    /// Parimutuel estimate: your share of the other choices' pool is stake / (choice pool + stake).
    /// Example: pool 1000, chosen pool 200, stake 50 gives 800 × 50 / 250 = 160 profit, doubled to
    /// 320 for VIP, and 50 + 160 = 210 is shown. With no participants yet, a flat 10 is used.
    /// </summary>
    void UpdateEstimate()
    {
        var stake = (int)StakeSlider.Value;
        StakeText.Text = $"{stake} / {_snapshot?.AvailableXp ?? 0} XP";
        if (_snapshot is null || ChoiceBox.SelectedItem is not ComboBoxItem { Tag: int id }) { EstimateText.Text = "Choisis une réponse pour voir le gain potentiel."; return; }
        var selected = _snapshot.Choices.Single(x => x.Id == id);
        var other = _snapshot.Pool - selected.Pool;
        var gross = _snapshot.Participants == 0 ? 10.0 : (double)other * stake / (selected.Pool + stake);
        if (_snapshot.IsVip) gross *= 2;
        EstimateText.Text = $"Retour estimé si tu gagnes : {stake + Math.Floor(gross):N0} XP{(_snapshot.IsVip ? " · VIP ×2 sur le bénéfice" : "")}. Variable jusqu’à la fermeture des mises, plafonné à 3 200 XP de solde.";
    }
    async void OnPlaceStake(object _, RoutedEventArgs __)
    {
        if (_busy || _snapshot is null || _paddock is null || _lifetime is null || ChoiceBox.SelectedItem is not ComboBoxItem { Tag: int choice }) return;
        // The token is captured before the dialog, so a subscription that ends while it is open
        // aborts the stake.
        var token = _lifetime.Token;
        var request = new PlacePredictionRequest { PredictionId = _snapshot.Id, Choice = choice, Stake = (int)StakeSlider.Value };
        if (!await MelralixDialog.ShowConfirmationAsync(
                XamlRoot,
                "Confirmer ta mise ?",
                $"{request.Stake} XP seront débités immédiatement. Tu peux perdre cette mise, des niveaux et ton badge.",
                "MISER", null, null, "ANNULER")
            || token.IsCancellationRequested || !_subscribed) return;
        await RunAsync(async () =>
        {
            var snapshot = await _paddock.Client.PlacePredictionAsync(request, deadline: DateTime.UtcNow.AddSeconds(10), cancellationToken: token);
            // Reached only after the server accepted the stake; the coordinator is then told the
            // balance changed.
            _paddock.TrackPendingPrediction();
            _paddock.NotifyExperienceBalanceChanged();
            return snapshot;
        });
    }

    async void OnCreate(object _, RoutedEventArgs __)
    {
        if (_paddock is null || _busy || _confirming || _lifetime is null) return;
        var error = PredictionDraftValidator.Validate(TitleBox.Text, OptionsBox.Text, out var request);
        if (error is not null) { NoticeText.Text = error; return; }
        var token = _lifetime.Token;
        // Keeps the buttons disabled for the whole dialog, even though RunAsync re-enables them
        // when it finishes.
        _confirming = true;
        SetButtons(false);
        try
        {
            if (!await MelralixDialog.ShowConfirmationAsync(
                    XamlRoot,
                    "Ouvrir les mises ?",
                    $"{request.Title}\n\n{string.Join("\n", request.Choices.Select(x => $"• {x}"))}\n\nLe pari sera immédiatement proposé aux spectateurs de Paddock Diffusion.",
                    "OUVRIR LES MISES", null, null, "ANNULER")
                || token.IsCancellationRequested || !_subscribed) return;
            // The success message appears only if the created snapshot was actually applied.
            if (!await RunAsync(() => _paddock.Client.CreatePredictionAsync(request, deadline: DateTime.UtcNow.AddSeconds(10), cancellationToken: token).ResponseAsync)
                || token.IsCancellationRequested || !_subscribed) return;
            NoticeText.Text = "Mises ouvertes · le pari est disponible dans Paddock Diffusion.";
            await MelralixDialog.ShowMessageAsync(XamlRoot, "Mises ouvertes", $"Le pari « {request.Title} » est maintenant disponible dans Paddock Diffusion.");
        }
        finally
        {
            _confirming = false;
            if (_subscribed) SetButtons(!_busy);
        }
    }
    async void OnReload(object _, RoutedEventArgs __)
    { if (DateTimeOffset.UtcNow >= _nextReadAttemptAt) await RefreshAsync(); }
    async void OnCloseBets(object _, RoutedEventArgs __) => await ManageAsync(PredictionAction.Lock);
    async void OnCancel(object _, RoutedEventArgs __) => await ManageAsync(PredictionAction.Cancel);
    async void OnSettle(object _, RoutedEventArgs __) => await ManageAsync(PredictionAction.Settle);
    /// <summary>
    /// Lock runs without confirmation; Cancel and Settle ask first. A choice id of 0 counts as no
    /// winner, and 0 is also sent for Lock and Cancel.
    /// </summary>
    async System.Threading.Tasks.Task ManageAsync(PredictionAction action)
    {
        if (_busy || _snapshot is null || _paddock is null || _lifetime is null) return;
        // The id is captured so the action is dropped if a different prediction arrived while the
        // dialog was open.
        var id = _snapshot.Id; var token = _lifetime.Token; var choice = (WinnerBox.SelectedItem as ComboBoxItem)?.Tag as int?;
        if (action == PredictionAction.Settle && choice.GetValueOrDefault() == 0) { NoticeText.Text = "Choisis la réponse gagnante."; return; }
        if (action != PredictionAction.Lock && !await MelralixDialog.ShowConfirmationAsync(
                XamlRoot, action == PredictionAction.Cancel ? "Annuler le pari ?" : "Valider ce résultat ?",
                action == PredictionAction.Cancel ? "Toutes les mises seront remboursées."
                    : $"Réponse gagnante : {((ComboBoxItem)WinnerBox.SelectedItem).Content}. La distribution est définitive.",
                "CONFIRMER", null, null, "ANNULER")
            || token.IsCancellationRequested || !_subscribed || _snapshot?.Id != id) return;
        var request = new ManagePredictionRequest { PredictionId = id, Action = action, WinningChoice = choice.GetValueOrDefault() };
        await RunAsync(() => _paddock.Client.ManagePredictionAsync(request, deadline: DateTime.UtcNow.AddSeconds(15), cancellationToken: token).ResponseAsync);
    }
}
