/*
 * Decides which moderation actions a chat message offers to the current user, and turns a sanction
 * notice into a French title and body text. Sanctions follow a strict rank order of administrator
 * over moderator over member, and deletion also allows one's own messages.
 */
using FenmeNex.Contracts.Paddock;

namespace FenmeNex.Client.Services;

/// <summary>
/// Centralise les décisions et formulations de modération du paddock.
/// Les vues créent les contrôles natifs et conservent les actions asynchrones, mais ces règles ne
/// dépendent pas de Windows Runtime.
/// </summary>
public static class ChatModerationPresentation
{
    /// <summary>
    /// A null or empty current user ID owns nothing, even when the message's UserId is also empty.
    /// </summary>
    public static bool IsOwnMessage(PaddockState actor, ChatMessage message)
        => !string.IsNullOrEmpty(actor.CurrentUserId) && actor.CurrentUserId == message.UserId;

    public static bool CanSanction(PaddockState actor, ChatMessage message)
    {
        if (!actor.CanModerate || string.IsNullOrEmpty(actor.CurrentUserId) || IsOwnMessage(actor, message))
        {
            return false;
        }

        // A non-administrator actor ranks 1 here, because CanModerate is already known to be true.
        // The strict comparison means a moderator cannot sanction another moderator, and an
        // administrator cannot sanction another administrator.
        var actorRank = actor.IsAdministrator ? 2 : 1;
        var targetRank = message.IsAdministrator ? 2 : message.IsModerator ? 1 : 0;
        return actorRank > targetRank;
    }

    /// <summary>
    /// An already deleted message is never offered again, and even one's own message needs
    /// CanModerate.
    /// </summary>
    public static bool CanDelete(PaddockState actor, ChatMessage message)
        => !message.Deleted && actor.CanModerate && (IsOwnMessage(actor, message) || CanSanction(actor, message));

    public static SanctionNotification Notification(ChatSanctionNotice notice)
    {
        // An automatic mute counts as a mute whatever Action holds.
        var muted = notice.Action == ChatModerationAction.Mute || notice.AutomaticMute;
        var banned = notice.Action == ChatModerationAction.Ban;
        var title = banned ? "Vous avez été banni de Paddock Diffusion"
            : muted ? "Vous avez été muté"
            : "Vous avez reçu un avertissement";
        // A ban with ExpiresAtUnix 0 is permanent. Other bans and mutes show their duration, and
        // warnings show their count, for example "Avertissement 2/3".
        var duration = banned && notice.ExpiresAtUnix == 0
            ? "Bannissement définitif."
            : muted || banned
                ? $"Durée : {Duration(notice.DurationMinutes)}."
                : $"Avertissement {notice.WarningCount}/3. Au troisième : mute de 5 minutes.";
        if (notice.AutomaticMute)
        {
            duration += "\nTrois avertissements : mute automatique.";
        }

        return new SanctionNotification(title, $"{duration}\n\nMotif : {notice.Reason}");
    }

    /// <summary>
    /// Days are tested before hours, so 1440 gives "1 jour", 120 gives "2 heures", 90 gives "90
    /// minutes", and zero or negative gives the open-ended phrase.
    /// </summary>
    private static string Duration(int minutes) => minutes switch
    {
        > 0 when minutes % 1440 == 0 => $"{minutes / 1440} jour{(minutes == 1440 ? "" : "s")}",
        > 0 when minutes % 60 == 0 => $"{minutes / 60} heure{(minutes == 60 ? "" : "s")}",
        > 0 => $"{minutes} minute{(minutes == 1 ? "" : "s")}",
        _ => "jusqu’à l’échéance fixée par la modération",
    };
}
