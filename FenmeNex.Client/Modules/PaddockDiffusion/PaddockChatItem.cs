/*
 * Wraps a chat message and an optional avatar as a bindable row, deriving display text, role badge
 * and colour, visibility flags and a local time from the message. UpdateMessage swaps the message
 * and raises change notifications for each property derived from it so bound views refresh;
 * UpdateAvatar does the same for the avatar alone.
 */
using FenmeNex.Client.Services.Experience;
using FenmeNex.Contracts.Paddock;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using System.ComponentModel;
using System.Linq;

namespace FenmeNex.Client.Modules.PaddockDiffusion;

internal sealed class PaddockChatItem : INotifyPropertyChanged
{
    public PaddockChatItem(ChatMessage source, ImageSource? avatar)
    {
        Source = source;
        Avatar = avatar;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public ChatMessage Source { get; private set; }

    public ImageSource? Avatar { get; private set; }

    public void UpdateMessage(ChatMessage source)
    {
        // An equal message raises no notifications, so repeating the same update causes no
        // rebinding.
        if (Source.Equals(source))
            return;

        Source = source;
        foreach (var propertyName in new[] { nameof(Username), nameof(Body), nameof(Badge), nameof(HasBadge), nameof(RoleVisibility), nameof(BadgeColor), nameof(VipVisibility), nameof(ExperienceRankName), nameof(ExperienceRankImage), nameof(ExperienceRankVisibility), nameof(Time) })
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EasterEggKeys)));
    }

    public void UpdateAvatar(ImageSource? avatar)
    {
        // Reference comparison: a different image object with the same content still notifies.
        if (ReferenceEquals(Avatar, avatar))
            return;

        Avatar = avatar;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Avatar)));
    }

    public string Username => Source.Username;
    /// <summary>
    /// Keys are comma-joined, so ["a","b"] becomes "a,b" and an empty list gives an empty string.
    /// </summary>
    public string EasterEggKeys => string.Join(',', Source.EasterEggs);
    public string Body => Source.Deleted ? "Message supprimé" : Source.Body;
    /// <summary>
    /// Administrator wins over moderator; neither gives an empty label, which HasBadge treats as no
    /// badge.
    /// </summary>
    public string Badge => Source.IsAdministrator ? "ADMIN" : Source.IsModerator ? "MOD" : string.Empty;
    public Visibility VipVisibility => Source.IsVip ? Visibility.Visible : Visibility.Collapsed;
    public bool HasBadge => Badge.Length > 0;
    public Visibility RoleVisibility => HasBadge ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The colour follows the badge precedence; the last colour applies when there is no badge, and
    /// RoleVisibility then hides it.
    /// </summary>
    public string BadgeColor => Source.IsAdministrator ? "#FFFF625A"
        : Source.IsModerator ? "#FFC794E8"
        : "#FFD0A65A";

    public string ExperienceRankName => Source.ExperienceRankName;
    public ImageSource? ExperienceRankImage => ExperienceRankPresentation.Badge(Source.ExperienceRankKey);
    /// <summary>
    /// The rank shows only when a badge image resolves for the rank key.
    /// </summary>
    public Visibility ExperienceRankVisibility => ExperienceRankImage is null ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// Unix seconds are converted to the machine's local zone and formatted on a 24-hour clock.
    /// </summary>
    public string Time => DateTimeOffset.FromUnixTimeSeconds(Source.CreatedAtUnix).ToLocalTime().ToString("HH:mm");
}
