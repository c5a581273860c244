/*
 * Runs the administration control panel: it searches and lists team members and edits their
 * permissions through the administration gRPC client, and it opens, ends and re-keys the live
 * session through the paddock coordinator. Initialize must run before LoadAsync, and LoadAsync
 * sets the user-management permission that gates every team feature. Shared flags keep overlapping
 * async handlers from running the same kind of operation twice on the UI thread. Paddock state
 * changes are queued onto the dispatcher and drawn by UpdateSessionState. Displayed publisher
 * credentials are wiped whenever the broadcast tab is left, the panel is hidden or unloaded, or
 * the session is no longer active.
 */
using System;
using System.Collections.Generic;
using FenmeNex.Client.Controls;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Administration;
using FenmeNex.Contracts.Paddock;
using Grpc.Core;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using AdministrationServiceClient = FenmeNex.Contracts.Administration.AdministrationService.AdministrationServiceClient;

namespace FenmeNex.Client.Views.ControlCenter.Administration;

public sealed partial class AdministrationPanel : UserControl
{
    /// <summary>
    /// Token source of the search in flight. SearchTeamAsync sets it, CancelTeamSearch cancels it,
    /// and only the owning search clears it, so a newer search's source is never wiped by an older
    /// one finishing.
    /// </summary>
    private System.Threading.CancellationTokenSource? _searchCancellation;
    /// <summary>
    /// Group number sent with ListTeamRequest; 1 is titled moderators, 2 VIP, anything else
    /// members.
    /// </summary>
    private int _teamGroup;
    private int _teamOffset;
    /// <summary>
    /// Offset the server returned for the next page, used as is by the next-page button.
    /// </summary>
    private int _teamNextOffset;
    /// <summary>
    /// _teamLoading allows one list request at a time; a call arriving meanwhile sets
    /// _teamRefreshPending and is replayed once when the running load finishes.
    /// </summary>
    private bool _teamLoading;
    private bool _teamRefreshPending;
    /// <summary>
    /// Shared by RemovePermissionAsync and OnSaveUserAccess so only one permission change is sent
    /// at a time.
    /// </summary>
    private bool _permissionOperation;
    private AdministrationServiceClient? _administration;
    private PaddockAccessCoordinator? _paddock;
    private UserAccessItem? _selectedUser;
    /// <summary>
    /// Stays false until LoadAsync reads the caller's access, so team features stay inert before
    /// that.
    /// </summary>
    private bool _canManageUsers;
    private bool _loading;
    /// <summary>
    /// Read by UpdateSessionState to disable every session button while a create, end or key
    /// rotation is running.
    /// </summary>
    private bool _sessionOperationRunning;
    /// <summary>
    /// True only while the end-session confirmation is open, which blocks a second dialog.
    /// </summary>
    private bool _endingSession;

    private void CancelTeamSearch()
    {
        // The source is only cancelled here; the owning search disposes it through its using
        // declaration.
        _searchCancellation?.Cancel();
        UserSuggestions.Visibility = Visibility.Collapsed;
    }

    private async void OnUserSearchChanged(object sender, TextChangedEventArgs e)
    {
        // Skips change events raised before the named suggestion list has been assigned.
        if (UserSuggestions is null)
            return;
        // Any edit to the query drops the current selection and hides its editor, so a save can't
        // target a stale user.
        _selectedUser = null;
        UserResultPanel.Visibility = Visibility.Collapsed;
        await SearchTeamAsync(debounce: true);
    }

    private async System.Threading.Tasks.Task SearchTeamAsync(bool debounce)
    {
        // Cancelling first means only the most recent search can ever update the suggestions.
        CancelTeamSearch();
        if (_administration is null || !_canManageUsers)
            return;
        var query = UserSearchBox.Text.Trim();
        // The query is trimmed first, so "  a " counts as one character and is rejected.
        if (query.Length < 2)
        {
            UserMessage.Text = "Saisis au moins 2 caractères.";
            return;
        }
        using var owner = new System.Threading.CancellationTokenSource();
        try
        {
        // Stored before the delay so the next keystroke cancels this search: typing "ab" then
        // "abc" within 350 ms makes the first delay throw and only "abc" reaches the server.
        _searchCancellation = owner;
            if (debounce)
                await System.Threading.Tasks.Task.Delay(350, owner.Token);
            var response = await _administration.SearchUsersAsync(
                    new SearchUsersRequest { Query = query },
                    deadline: DateTime.UtcNow.AddSeconds(10),
                    cancellationToken: owner.Token);
            var suggestions = new List<TeamMemberViewModel>();
            // View models are built one at a time in server order.
            foreach (var user in response.Users)
                suggestions.Add(await TeamMemberViewModel.CreateAsync(user));
            // The awaits above leave room for a newer search to start; this check stops stale
            // results from overwriting its suggestions.
            owner.Token.ThrowIfCancellationRequested();
            UserSuggestions.ItemsSource = suggestions;
            UserSuggestions.Visibility = suggestions.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            UserMessage.Text = suggestions.Count == 0 ? "Aucun membre trouvé." : "Sélectionne un membre pour gérer ses accès.";
        }
        catch (OperationCanceledException)
        {
        }
        catch (RpcException) when (owner.IsCancellationRequested)
        {
        }
            catch (RpcException)
        {
            UserMessage.Text = "Recherche indisponible. Réessaie dans un instant.";
        }
        finally
        {
            // A newer search may already have replaced the field, so it is cleared only if it
            // still holds this search's source.
            if (ReferenceEquals(_searchCancellation, owner)) _searchCancellation = null;
        }
    }

    private void OnSuggestionSelected(object sender, SelectionChangedEventArgs e)
    {
        if (UserSuggestions.SelectedItem is not TeamMemberViewModel item)
            return;
        SelectTeamUser(item.Source);
        // Cancelling also collapses the suggestion list once a member is picked.
        CancelTeamSearch();
    }

    private void OnTeamMemberSelected(object sender, SelectionChangedEventArgs e)
    {
        if (TeamMembersList.SelectedItem is TeamMemberViewModel item)
            SelectTeamUser(item.Source);
    }

    private void SelectTeamUser(UserAccessItem user)
    {
        _selectedUser = user;
        ResultUsername.Text = user.Username;
        ModeratorCheckBox.IsChecked = user.Role == ApplicationRole.Moderator;
        VipCheckBox.IsChecked = user.ManualVip;
        // Admin accounts are shown read-only: both checkboxes and the save button are disabled.
        var editable = user.Role != ApplicationRole.Admin;
        VipCheckBox.IsEnabled = SaveUserAccessButton.IsEnabled = ModeratorCheckBox.IsEnabled = editable;
        UserResultPanel.Visibility = Visibility.Visible;
    }

    private async void OnTeamGroup(object sender, RoutedEventArgs e)
    {
        // The button's Tag must hold a numeric string, or int.Parse throws; switching group always
        // restarts at the first page.
        _teamGroup = int.Parse((string)((Button)sender).Tag);
        _teamOffset = 0;
        await RefreshTeamAsync();
    }

    private async void OnPreviousTeamPage(object sender, RoutedEventArgs e)
    {
        // Steps back by the page size of 10, clamped at 0, matching the page number computed from
        // offset / 10 below.
        _teamOffset = Math.Max(0, _teamOffset - 10);
        await RefreshTeamAsync();
    }

    private async void OnNextTeamPage(object sender, RoutedEventArgs e)
    {
        _teamOffset = _teamNextOffset;
        await RefreshTeamAsync();
    }

    public async System.Threading.Tasks.Task RefreshTeamAsync()
    {
        // Loads only when the panel and its team page are both visible and the user may manage
        // users.
        if (_administration is null || !_canManageUsers || Visibility != Visibility.Visible
            || UserManagementPanel.Visibility != Visibility.Visible)
            return;
        if (_teamLoading)
        {
            _teamRefreshPending = true;
            return;
        }
        _teamLoading = true;
        // Group and offset are captured so the result can be checked against the values current
        // after the awaits.
        var group = _teamGroup;
        var offset = _teamOffset;
        // Paging stays disabled during the request and is re-enabled only from a successful
        // response.
        PreviousTeamPageButton.IsEnabled = NextTeamPageButton.IsEnabled = false;
        try
        {
            var response = await _administration.ListTeamAsync(new ListTeamRequest
                {
                    Group = group,
                    Offset = offset
                },
                deadline: DateTime.UtcNow.AddSeconds(10));
            var items = new List<TeamMemberViewModel>();
            foreach (var user in response.Users)
                items.Add(await TeamMemberViewModel.CreateAsync(user));
            // If the group or page changed while loading, the result is discarded and a reload is
            // queued with the current values.
            if (group != _teamGroup || offset != _teamOffset)
            {
                _teamRefreshPending = true;
                return;
            }
            TeamMembersList.ItemsSource = items;
            TeamListTitle.Text = group == 1 ? "Modérateurs" : group == 2 ? "VIP" : "Membres";
            TeamListMessage.Text = items.Count == 0 ? "Aucun membre sur cette page."
                : $"Page {(offset / 10) + 1} · {items.Count} membre(s)";
            _teamNextOffset = response.NextOffset;
            PreviousTeamPageButton.IsEnabled = offset > 0;
            NextTeamPageButton.IsEnabled = response.HasMore;
        }
        catch (RpcException)
        {
            TeamListMessage.Text = "Liste indisponible. Rouvre Équipe pour réessayer.";
        }
        finally
        {
            _teamLoading = false;
            // Replays one queued refresh after the flag is cleared, so several calls made during a
            // load collapse into a single reload.
            if (_teamRefreshPending)
            {
                _teamRefreshPending = false;
                await RefreshTeamAsync();
            }
        }
    }

    private async void OnRemoveModerator(object sender, RoutedEventArgs e) => await RemovePermissionAsync(sender, true);
    private async void OnRemoveVip(object sender, RoutedEventArgs e) => await RemovePermissionAsync(sender, false);

    private async System.Threading.Tasks.Task RemovePermissionAsync(object sender, bool moderator)
    {
        // The sender must be a MenuFlyoutItem, or the cast throws; its Tag carries the row's view
        // model.
        if (_administration is null || !_canManageUsers || _permissionOperation
                || ((MenuFlyoutItem)sender).Tag is not TeamMemberViewModel item)
            return;
        _permissionOperation = true;
        try
        {
            var permission = moderator ? "la modération" : "le VIP manuel";
            if (!await ConfirmAsync("Retirer une permission ?", $"Retirer {permission} à {item.Username} ? Ses autres permissions seront conservées."))
                return;
            // Only one field is updated: removing moderation sets the role to User with
            // UpdateRole, removing VIP clears ManualVip with UpdateManualVip, and the other
            // permission is left untouched.
            var response = await _administration.SetUserAccessAsync(new SetUserAccessRequest
                {
                    UserId = item.Source.UserId,
                    Role = ApplicationRole.User,
                    UpdateRole = moderator,
                    UpdateManualVip = !moderator,
                    ManualVip = false
                },
                deadline: DateTime.UtcNow.AddSeconds(10));
            // A user who is still VIP after manual VIP is removed gets VIP from another source, so
            // a dedicated message is shown instead of the server's.
            UserMessage.Text = response.Success && !moderator && response.User.IsVip
                ? "VIP manuel retiré. Le VIP Patreon reste actif."
                : response.Message;
            if (response.Success) await RefreshTeamAsync();
        }
        catch (RpcException)
        {
            UserMessage.Text = "Modification indisponible. Vérifie la connexion et réessaie.";
        }
        finally
        {
            _permissionOperation = false;
        }
    }

    private void OnRegieSelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (SessionPage is null)
            return;
        // Items without a string tag fall back to the session page.
        var tag = (args.SelectedItem as NavigationViewItem)?.Tag as string ?? "session";
        // Users without user-management permission are redirected to the session page.
        if (tag == "team" && !_canManageUsers) tag = "session";
        SessionPage.Visibility = tag == "session" ? Visibility.Visible : Visibility.Collapsed;
        BroadcastPage.Visibility = tag == "broadcast" ? Visibility.Visible : Visibility.Collapsed;
        GuidePage.Visibility = tag == "guide" ? Visibility.Visible : Visibility.Collapsed;
        PredictionsPage.Visibility = tag == "predictions" ? Visibility.Visible : Visibility.Collapsed;
        UserManagementPanel.Visibility = tag == "team" ? Visibility.Visible : Visibility.Collapsed;
        // Each tab switch scrolls back to the top without animation.
        RegieScrollViewer.ChangeView(null, 0, null, disableAnimation: true);
        // Leaving the broadcast tab wipes any displayed server address and key.
        if (tag != "broadcast") ClearPublisherCredentials();
        // The team list is reloaded without awaiting; RefreshTeamAsync itself checks visibility
        // and permission.
        if (tag == "team") _ = RefreshTeamAsync();
    }

    private void ClearPublisherCredentials()
    {
        PublisherServerBox.Text = string.Empty;
        PublisherKeyBox.Text = string.Empty;
        PublisherCredentialsPanel.Visibility = Visibility.Collapsed;
    }

    public AdministrationPanel()
    {
        InitializeComponent();
        // Unloading wipes displayed credentials and stops any pending search.
        Unloaded += (_, _) =>
        {
            ClearPublisherCredentials();
            CancelTeamSearch();
        };
        // Hiding the panel does the same, through a callback on the Visibility property.
        RegisterPropertyChangedCallback(VisibilityProperty, (_, _) =>
        {
            if (Visibility != Visibility.Visible) ClearPublisherCredentials();
            if (Visibility != Visibility.Visible) CancelTeamSearch();
        });
    }

    public void Initialize(AdministrationServiceClient administration, PaddockAccessCoordinator paddock)
    {
        _administration = administration;
        _paddock = paddock;
        // The predictions page gets the same coordinator in manager mode.
        PredictionsPage.Initialize(paddock, manager: true);
        // Session state pushed by the coordinator is drawn through OnPaddockStateChanged.
        _paddock.StateChanged += OnPaddockStateChanged;
    }

    public async System.Threading.Tasks.Task<AccessProfile?> LoadAsync()
    {
        // Returns null when Initialize hasn't run or a load is already in progress.
        if (_administration is null || _paddock is null || _loading)
            return null;

        _loading = true;
        try
        {
            var access = await _administration.GetMyAccessAsync(new GetMyAccessRequest());
            // Any role other than Admin is labelled as moderator.
            RoleLabel.Text = access.Role == ApplicationRole.Admin ? "ADMINISTRATEUR" : "MODÉRATEUR";
            _canManageUsers = access.CanManageUsers;
            TeamNavigationItem.Visibility = _canManageUsers ? Visibility.Visible : Visibility.Collapsed;
            // If permission was lost while the team tab was selected, selection moves to the
            // session tab, which also hides the team page.
            if (!_canManageUsers && RegieNavigation.SelectedItem == TeamNavigationItem)
                RegieNavigation.SelectedItem = SessionNavigationItem;

            // The access profile is only returned after the session state has also been loaded and
            // drawn.
            var state = await _paddock.RefreshAsync();
            UpdateSessionState(state);
            return access;
        }
        catch (RpcException)
        {
            SessionMessage.Text = "Impossible de charger la régie. Vérifie la connexion, puis rouvre cette section.";
            return null;
        }
        finally
        {
            _loading = false;
        }
    }

    private async void OnCreateSession(object sender, RoutedEventArgs e)
    {
        if (_paddock is null || _sessionOperationRunning)
            return;
        // The access code must be at least 3 characters after trimming.
        if (AccessCodeBox.Text.Trim().Length < 3)
        {
            SessionMessage.Text = "Choisis un code d’accès d’au moins 3 caractères.";
            AccessCodeBox.Focus(FocusState.Programmatic);
            return;
        }
        _sessionOperationRunning = true;
        AccessCodeBox.Focus(FocusState.Programmatic);
        CreateSessionButton.IsEnabled = false;
        try
        {
            var result = await _paddock.Client.CreateSessionAsync(new CreatePaddockSessionRequest
            {
                AccessCode = AccessCodeBox.Text.Trim()
            });
            SessionMessage.Text = result.Message;
            if (result.Success)
            {
                AccessCodeBox.Text = string.Empty;
                // The returned state is drawn at once, then the coordinator is refreshed so its
                // cached state matches.
                UpdateSessionState(result.State);
                await _paddock.RefreshAsync();
            }
        }
        catch (RpcException ex)
        {
            SessionMessage.Text = ex.Status.Detail;
        }
        finally
        {
            _sessionOperationRunning = false;
            // The flag is cleared before redrawing because UpdateSessionState uses it to re-enable
            // the buttons.
            UpdateSessionState(_paddock.State);
        }
    }

    private async void OnEndSession(object sender, RoutedEventArgs e)
    {
        if (_paddock is null || _sessionOperationRunning || _endingSession)
            return;
        // Guards only the dialog; it is reset as soon as the dialog closes.
        _endingSession = true;
        bool confirmed;
        try
        {
            confirmed = await ConfirmAsync("Terminer la séance ?", "Le direct, le chat et le module seront immédiatement fermés chez tous les spectateurs.");
        }
        finally
        {
            _endingSession = false;
        }
        // Another session operation may have started while the dialog was open, so this is checked
        // again.
        if (!confirmed || _sessionOperationRunning)
            return;
        _sessionOperationRunning = true;
        EndSessionButton.IsEnabled = false;
        try
        {
            var result = await _paddock.Client.EndSessionAsync(new EndPaddockSessionRequest());
            SessionMessage.Text = result.Message;
            UpdateSessionState(result.State);
            if (result.Success) await _paddock.RefreshAsync();
        }
        catch (RpcException ex)
        {
            SessionMessage.Text = ex.Status.Detail;
        }
        finally
        {
            _sessionOperationRunning = false;
            UpdateSessionState(_paddock.State);
        }
    }

    private async void OnRotatePublisherKey(object sender, RoutedEventArgs e)
    {
        if (_paddock is null || _sessionOperationRunning)
            return;
        // Set before the confirmation so other session operations stay blocked while the dialog is
        // open; declining still passes through the outer finally.
        _sessionOperationRunning = true;
        try
        {
        if (!await ConfirmAsync("Générer une clé OBS ?",
            "Toute ancienne clé de ton compte cessera immédiatement de fonctionner. Si OBS utilise déjà une clé, conserve-la sauf si tu souhaites la remplacer, puis copie la nouvelle clé dans OBS avant toute reconnexion."))
            return;
        RotateKeyButton.IsEnabled = false;
        try
        {
            var credentials = await _paddock.Client.RotatePublisherKeyAsync(new RotatePublisherKeyRequest());
            SessionMessage.Text = credentials.Message;
            if (!credentials.Success) return;
            // If the user left the broadcast tab or the panel was hidden during the request, the
            // key is not shown.
            if (BroadcastPage.Visibility != Visibility.Visible || Visibility != Visibility.Visible)
            {
                SessionMessage.Text = "La clé a été générée, mais la section a été quittée. Génère une nouvelle clé dans Diffusion OBS pour la consulter.";
                return;
            }
            PublisherServerBox.Text = credentials.ServerUri;
            PublisherKeyBox.Text = credentials.StreamKey;
            PublisherCredentialsPanel.Visibility = Visibility.Visible;
        }
        catch (RpcException ex)
        {
            SessionMessage.Text = ex.Status.Detail;
        }
        }
        finally
        {
            _sessionOperationRunning = false;
            UpdateSessionState(_paddock.State);
        }
    }

    private void OnCopyPublisherKey(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(PublisherKeyBox.Text))
            return;
        var package = new DataPackage();
        package.SetText(PublisherKeyBox.Text);
        // Flush keeps the copied text on the clipboard after the app exits.
        Clipboard.SetContent(package);
        Clipboard.Flush();
        SessionMessage.Text = "Clé OBS copiée. Masque-la après l’avoir ajoutée dans OBS.";
    }

    private void OnHidePublisherKey(object sender, RoutedEventArgs e)
    {
        ClearPublisherCredentials();
        SessionMessage.Text = "La clé n’est plus affichée dans Melralix.";
    }

    private async void OnSearchUser(object sender, RoutedEventArgs e) => await SearchTeamAsync(debounce: false);

    private async void OnSaveUserAccess(object sender, RoutedEventArgs e)
    {
        // The save button's state is checked as well, so admin targets can't be saved through this
        // path.
        if (_administration is null || _selectedUser is null || !_canManageUsers
            || !SaveUserAccessButton.IsEnabled || _permissionOperation)
            return;
        var moderator = ModeratorCheckBox.IsChecked == true;
        var vip = VipCheckBox.IsChecked == true;
        // The form is compared with the loaded user: a moderator with ManualVip false, saved with
        // moderator unchecked and VIP checked, sends Role User with both update flags set.
        var roleChanged = moderator != (_selectedUser.Role == ApplicationRole.Moderator);
        var vipChanged = vip != _selectedUser.ManualVip;
        if (!roleChanged && !vipChanged)
        {
            UserMessage.Text = "Aucun changement à enregistrer.";
            return;
        }
        _permissionOperation = true;
        SaveUserAccessButton.IsEnabled = false;
        SearchUserButton.IsEnabled = false;
        // The id is captured because typing in the search box can clear _selectedUser during the
        // await.
        var selectedUserId = _selectedUser.UserId;
        try
        {
            var result = await _administration.SetUserAccessAsync(new SetUserAccessRequest
            {
                UserId = selectedUserId,
                Role = moderator ? ApplicationRole.Moderator : ApplicationRole.User,
                ManualVip = vip,
                UpdateRole = roleChanged,
                UpdateManualVip = vipChanged
            });
            UserMessage.Text = result.Message;
            if (result.Success)
            {
                // The editor is refreshed with the server's copy only if the same user is still
                // selected.
                if (_selectedUser?.UserId == selectedUserId)
                    SelectTeamUser(result.User);
                await RefreshTeamAsync();
            }
        }
        catch (RpcException ex)
        {
            UserMessage.Text = ex.Status.Detail;
        }
        finally
        {
            _permissionOperation = false;
            // With no user selected, the comparison is true, so the button is enabled again.
            SaveUserAccessButton.IsEnabled = _selectedUser?.Role != ApplicationRole.Admin;
            SearchUserButton.IsEnabled = true;
        }
    }

    private void OnPaddockStateChanged(object? sender, PaddockState state)
    {
        // Queues the redraw on the control's dispatcher so it runs on the UI thread; the result of
        // TryEnqueue is ignored.
        _ = DispatcherQueue.TryEnqueue(() => UpdateSessionState(state));
    }

    private void UpdateSessionState(PaddockState? state)
    {
        // A null argument falls back to the coordinator's state, then to a default state.
        state ??= _paddock?.State ?? new PaddockState();
        // A live stream takes precedence over an open session that is waiting for the signal.
        SessionStateLabel.Text = state.StreamOnline
            ? "En direct"
            : state.SessionActive ? "Ouverte · en attente d’OBS"
            : "Fermée";
        SessionIndicator.Fill = new SolidColorBrush(state.StreamOnline
            ? Windows.UI.Color.FromArgb(255, 91, 213, 145)
            : state.SessionActive
                ? Windows.UI.Color.FromArgb(255, 215, 171, 88)
                : Windows.UI.Color.FromArgb(255, 111, 114, 121));
        // Create and the access code are usable only with no session, end and key rotation only
        // with one, and all four are disabled while an operation runs.
        CreateSessionButton.IsEnabled = !state.SessionActive && !_sessionOperationRunning;
        EndSessionButton.IsEnabled = state.SessionActive && !_sessionOperationRunning;
        RotateKeyButton.IsEnabled = state.SessionActive && !_sessionOperationRunning;
        AccessCodeBox.IsEnabled = !state.SessionActive && !_sessionOperationRunning;
        BroadcastHint.Text = state.SessionActive
            ? (state.StreamOnline
                ? "Le serveur reçoit le signal OBS."
                : "La séance est ouverte. Prépare OBS, puis démarre le streaming.")
            : "Ouvre d’abord une séance dans l’onglet Séance.";
        SessionNextStep.Text = state.SessionActive
            ? "La séance est ouverte. Utilise Diffusion OBS pour démarrer ou vérifier la vidéo."
            : "Une fois la séance ouverte, passe à Diffusion OBS pour préparer le signal vidéo.";
        // Ending a session also wipes any displayed publisher credentials.
        if (!state.SessionActive) ClearPublisherCredentials();
        ViewerCountLabel.Text = state.ConnectedClients.ToString();
        QueueCountLabel.Text = state.QueueLength.ToString();
        // A non-positive target capacity shows the fixed default instead.
        CapacityLabel.Text = state.TargetConcurrentViewers > 0 ? state.TargetConcurrentViewers.ToString() : "500";
    }

    /// <summary>
    /// Returns the dialog's answer; ending a session, rotating the key and removing a permission
    /// all wait on it.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> ConfirmAsync(string title, string body)
        => await MelralixDialog.ShowConfirmationAsync(
            XamlRoot,
            title,
            body,
            "CONFIRMER",
            closeText: "ANNULER");
}
