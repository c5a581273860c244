using FenmeNex.Contracts.Administration;
using FenmeNex.Contracts.Profile;
using FenmeNex.Contracts.Support;
using Grpc.Core;

namespace FenmeNex.Server.Stub.State;

/// <summary>
/// Profile, identities, support and administration. A new name at most every 7 days, a new photo every hour
/// (presets 1 to 4 at any time), and at most 5 profile changes a minute (past that: ResourceExhausted).
/// The administrator (and only them) manages roles and manual VIP; their own account can't be edited.
/// </summary>
public sealed partial class StubStore
{
    public ProfileResponse GetProfile(string userId)
    {
        lock (_gate) return Profile(User(userId), true, "");
    }

    /// <summary>A preset, or a JPEG/PNG photo of 2 MB at most with a crop the client's dialog allows. The photo is
    /// kept as sent: the stand-in has no image library to crop or re-encode it.</summary>
    public ProfileResponse SetAvatar(string userId, SetAvatarRequest request)
    {
        lock (_gate)
        {
            var account = Throttled(userId);
            var image = request.CustomImage.Span;
            var problem = image.Length == 0 ? request.Preset is < 1 or > 4 ? "Avatar inconnu : choisis l’un des quatre avatars proposés." : null
                : Now < account.PhotoChangeAt ? "Tu as changé ta photo récemment : patiente avant d’en importer une autre."
                : image.Length > 2 * 1024 * 1024 ? "Image refusée : 2 Mo maximum."
                : !image.StartsWith((ReadOnlySpan<byte>)[0xFF, 0xD8, 0xFF]) && !image.StartsWith((ReadOnlySpan<byte>)[0x89, 0x50, 0x4E, 0x47])
                    ? "Image refusée : seuls les fichiers JPEG et PNG sont acceptés."
                : request.CropZoom is < 1 or > 3 || Math.Abs(request.CropOffsetX) > 1 || Math.Abs(request.CropOffsetY) > 1
                    || request.CropRotationDegrees is not (0 or 90 or 180 or 270) ? "Recadrage invalide."
                : null;
            if (problem is not null) return Profile(account, false, problem);
            if (image.Length == 0) (account.AvatarPreset, account.CustomAvatar) = (request.Preset, []);
            else (account.CustomAvatar, account.PhotoChangeAt) = (image.ToArray(), Now.AddHours(1));
            IdentityChanged(account);
            return Profile(account, true, "Avatar mis à jour.");
        }
    }

    public ProfileResponse SetUsername(string userId, SetUsernameRequest request)
    {
        var username = request.Username.Trim();
        lock (_gate)
        {
            var account = Throttled(userId);
            var problem = Now < account.UsernameChangeAt ? "Tu as changé de pseudo récemment : patiente avant le prochain changement."
                : username == account.Username ? "C’est déjà ton pseudo." : UsernameProblem(username, account);
            if (problem is not null) return Profile(account, false, problem);
            (account.Username, account.UsernameChangeAt) = (username, Now.AddDays(7));
            IdentityChanged(account);
            return Profile(account, true, "Pseudo mis à jour.");
        }
    }

    public IdentityList GetIdentities(IdentityRequest request)
    {
        if (request.UserIds.Count > 10) throw Fail(StatusCode.InvalidArgument, "10 identifiants au maximum par demande.");
        lock (_gate)
        {
            return new IdentityList
            {
                Identities =
                {
                    request.UserIds.Distinct().Where(_accounts.ContainsKey).Select(id => _accounts[id]).Select(account => new UserIdentity
                    {
                        UserId = account.Id, Username = account.Username, AvatarPreset = account.AvatarPreset,
                        CustomAvatarJpeg = Bytes(account.CustomAvatar), IsVip = account.IsVip,
                    }),
                },
            };
        }
    }

    public SupportStatusResponse SupportStatus(string userId)
    {
        lock (_gate)
        {
            var account = User(userId);
            return new SupportStatusResponse
            {
                CreatorUrl = _creatorUrl, ProviderConfigured = true, VipActive = account.PatreonVip, AccountLinked = account.PatreonLinked,
                Message = account.PatreonVip ? "Soutien Patreon actif : merci !"
                    : "Ce serveur de démonstration n’est relié à aucun service de paiement : le soutien Patreon n’y est pas possible.",
            };
        }
    }

    /// <summary>The https page of the stand-in where linking would start (it says linking is unavailable here).</summary>
    public PatreonLinkResponse BeginPatreonLink(string userId, string host)
    {
        lock (_gate)
        {
            var account = User(userId);
            if (Now - account.LastPatreonLink < TimeSpan.FromSeconds(10)) throw Fail(StatusCode.ResourceExhausted, "Patiente quelques secondes.");
            account.LastPatreonLink = Now;
            return new PatreonLinkResponse { BrowserUrl = $"https://{host}/support/patreon/link" };
        }
    }

    /// <summary>Test hook: what the Patreon (billing) service would report for this account; paid makes it VIP.</summary>
    public void SetPatreonSupport(string email, bool linked, bool paid)
    {
        lock (_gate)
        {
            var account = ByEmail(email);
            (account.PatreonLinked, account.PatreonVip) = (linked || paid, paid);
            IdentityChanged(account);
            NotifyAccessChanged(account);
        }
    }

    public AccessProfile GetMyAccess(string userId)
    {
        lock (_gate)
        {
            var role = RoleOf(User(userId));
            return new AccessProfile { Role = role, CanManageUsers = role == ApplicationRole.Admin, CanManageBroadcasts = role != ApplicationRole.User };
        }
    }

    /// <summary>Name containing the query, or the exact e-mail; 10 results at most.</summary>
    public SearchUsersResponse SearchUsers(string userId, SearchUsersRequest request)
    {
        var query = request.Query.Trim();
        lock (_gate)
        {
            RequireAdmin(userId);
            if (query.Length < 2) throw Fail(StatusCode.InvalidArgument, "Saisis au moins 2 caractères.");
            return new SearchUsersResponse
            {
                Users = { Members().Where(item => item.Username.Contains(query, StringComparison.OrdinalIgnoreCase) || item.Email == Email(query)).Take(10).Select(AccessItem) },
            };
        }
    }

    /// <summary>Group 0 every member, 1 moderators, 2 VIPs; by name, pages of 10.</summary>
    public ListTeamResponse ListTeam(string userId, ListTeamRequest request)
    {
        lock (_gate)
        {
            RequireAdmin(userId);
            var members = Members().Where(item => request.Group switch { 1 => RoleOf(item) == ApplicationRole.Moderator, 2 => item.IsVip, _ => true }).ToList();
            var offset = Math.Max(0, request.Offset);
            return new ListTeamResponse
            {
                Users = { members.Skip(offset).Take(10).Select(AccessItem) }, NextOffset = offset + 10, HasMore = offset + 10 < members.Count,
            };
        }
    }

    public SetUserAccessResponse SetUserAccess(string userId, SetUserAccessRequest request)
    {
        lock (_gate)
        {
            RequireAdmin(userId);
            if (!_accounts.TryGetValue(request.UserId, out var target) || !target.Verified) return new SetUserAccessResponse { Message = "Membre introuvable." };
            var problem = IsAdmin(target) ? "Le compte administrateur ne peut pas être modifié."
                : !request.UpdateRole && !request.UpdateManualVip ? "Aucun changement à enregistrer."
                : request.UpdateRole && request.Role == ApplicationRole.Admin ? "Le rôle administrateur ne peut pas être attribué."
                : null;
            if (problem is not null) return new SetUserAccessResponse { Message = problem, User = AccessItem(target) };
            var changes = new List<string>();
            if (request.UpdateRole && target.GrantedRole != request.Role)
            {
                target.GrantedRole = request.Role;
                changes.Add(request.Role == ApplicationRole.Moderator ? "modération accordée" : "modération retirée");
            }
            if (request.UpdateManualVip && target.ManualVip != request.ManualVip)
            {
                target.ManualVip = request.ManualVip;
                changes.Add(request.ManualVip ? "VIP manuel accordé" : "VIP manuel retiré");
            }
            if (changes.Count > 0)
            {
                IdentityChanged(target);
                NotifyAccessChanged(target);
            }
            return new SetUserAccessResponse
            {
                Success = true, User = AccessItem(target),
                Message = changes.Count == 0 ? "Ces accès étaient déjà en place." : $"{target.Username} : {string.Join(", ", changes)}.",
            };
        }
    }

    private void RequireAdmin(string userId)
    {
        if (!IsAdmin(User(userId))) throw Fail(StatusCode.PermissionDenied, "Réservé à l’administrateur.");
    }

    private IEnumerable<Account> Members() =>
        _accounts.Values.Where(item => item.Verified).OrderBy(item => item.Username, StringComparer.OrdinalIgnoreCase);

    private void IdentityChanged(Account account) => Identities.Publish(new IdentityChange { UserIds = { account.Id } });

    private UserAccessItem AccessItem(Account account) => new()
    {
        UserId = account.Id, Username = account.Username, Role = RoleOf(account), ManualVip = account.ManualVip,
        IsVip = account.IsVip, AvatarPreset = account.AvatarPreset, CustomAvatarJpeg = Bytes(account.CustomAvatar),
    };

    private ProfileResponse Profile(Account account, bool success, string message) => new()
    {
        Success = success, Message = message, Username = account.Username, AvatarPreset = account.AvatarPreset,
        UsernameChangeAvailableAtUnix = account.UsernameChangeAt > Now ? account.UsernameChangeAt.ToUnixTimeSeconds() : 0,
        AvatarChangeAvailableAtUnix = account.PhotoChangeAt > Now ? account.PhotoChangeAt.ToUnixTimeSeconds() : 0,
        CustomAvatarJpeg = Bytes(account.CustomAvatar),
    };

    private Account Throttled(string userId)
    {
        var account = User(userId);
        account.ProfileCalls.RemoveAll(time => Now - time >= TimeSpan.FromMinutes(1));
        if (account.ProfileCalls.Count >= 5) throw Fail(StatusCode.ResourceExhausted, "Trop de modifications. Réessaie dans une minute.");
        account.ProfileCalls.Add(Now);
        return account;
    }
}
