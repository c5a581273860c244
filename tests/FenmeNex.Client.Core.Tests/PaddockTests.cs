/*
 * Table-driven checks of the client's pure helpers for paddock chat: who may sanction or delete a
 * message, the wording of sanction notices, prediction draft validation, the single use of the
 * player's data URI document, and compact counts. No test touches the network; each builds its
 * inputs and compares one returned value.
 */
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Paddock;

namespace FenmeNex.Client.Core.Tests;

public sealed class PaddockTests
{
    /// <summary>
    /// Rank runs member, then moderator, then administrator; a sanction needs CanModerate, a known
    /// user id, another person's message and a rank strictly above the author's, so a moderator can
    /// sanction a member but not another moderator.
    /// </summary>
    [Theory]
    [InlineData(false, false, "me", "u", false, false, false)] // not a moderator
    [InlineData(true, false, "", "u", false, false, false)]    // identity unknown
    [InlineData(true, true, "me", "me", false, false, false)]  // own message
    [InlineData(true, false, "me", "u", false, false, true)]   // moderator over member
    [InlineData(true, false, "me", "u", true, false, false)]   // moderator over moderator
    [InlineData(true, true, "me", "u", true, false, true)]     // administrator over moderator
    [InlineData(true, true, "me", "u", false, true, false)]    // administrator over administrator
    public void CanSanction_RequiresAStrictlyHigherRank(
        bool canModerate, bool actorAdmin, string actorId, string authorId, bool authorModerator, bool authorAdmin, bool expected)
    {
        var actor = new PaddockState { CanModerate = canModerate, IsAdministrator = actorAdmin, CurrentUserId = actorId };
        var message = new ChatMessage { UserId = authorId, IsModerator = authorModerator, IsAdministrator = authorAdmin };

        Assert.Equal(expected, ChatModerationPresentation.CanSanction(actor, message));
    }

    /// <summary>
    /// Deleting needs CanModerate even for one's own message, and never applies to a message
    /// already deleted; for other authors the rank rule of CanSanction applies.
    /// </summary>
    [Theory]
    [InlineData(true, "me", false, false, true)]  // own message
    [InlineData(true, "me", false, true, false)]  // already deleted
    [InlineData(false, "me", false, false, false)] // members cannot delete, even their own
    [InlineData(true, "u", false, false, true)]   // sanctionable author
    [InlineData(true, "u", true, false, false)]   // higher-ranked author
    public void CanDelete_OwnOrSanctionableLiveMessagesOnly(bool canModerate, string authorId, bool authorAdmin, bool deleted, bool expected)
    {
        var actor = new PaddockState { CanModerate = canModerate, CurrentUserId = "me" };
        var message = new ChatMessage { UserId = authorId, IsAdministrator = authorAdmin, Deleted = deleted };

        Assert.Equal(expected, ChatModerationPresentation.CanDelete(actor, message));
    }

    /// <summary>
    /// A warning below three shows its count out of 3, and the third, flagged as an automatic mute,
    /// reads as a mute; a ban with an ExpiresAtUnix of zero reads as definitive, while one with an
    /// expiry states its 4320 minutes as 3 days.
    /// </summary>
    [Theory]
    [InlineData(ChatModerationAction.Warn, 0L, 2, false, 0, "Vous avez reçu un avertissement",
        "Avertissement 2/3. Au troisième : mute de 5 minutes.")]
    [InlineData(ChatModerationAction.Warn, 1L, 3, true, 5, "Vous avez été muté",
        "Durée : 5 minutes.\nTrois avertissements : mute automatique.")]
    [InlineData(ChatModerationAction.Ban, 0L, 0, false, 0, "Vous avez été banni de Paddock Diffusion", "Bannissement définitif.")]
    [InlineData(ChatModerationAction.Ban, 1L, 0, false, 4320, "Vous avez été banni de Paddock Diffusion", "Durée : 3 jours.")]
    public void Notification_DescribesTheSanction(
        ChatModerationAction action, long expires, int warnings, bool automaticMute, int minutes, string title, string body)
    {
        var notice = new ChatSanctionNotice
        {
            Action = action, ExpiresAtUnix = expires, WarningCount = warnings,
            AutomaticMute = automaticMute, DurationMinutes = minutes, Reason = "spam",
        };

        var notification = ChatModerationPresentation.Notification(notice);

        Assert.Equal(title, notification.Title);
        // Every notice ends with a blank line and the reason after "Motif :".
        Assert.Equal(body + "\n\nMotif : spam", notification.Message);
    }

    /// <summary>
    /// 2880 minutes is a whole number of days, so it shows 2 days; 90 minutes is not a whole number
    /// of hours, so it stays in minutes; a value of 1 takes the singular; 0 gives an open-ended
    /// wording.
    /// </summary>
    [Theory]
    [InlineData(2880, "2 jours")]
    [InlineData(1440, "1 jour")]
    [InlineData(120, "2 heures")]
    [InlineData(60, "1 heure")]
    [InlineData(90, "90 minutes")]
    [InlineData(1, "1 minute")]
    [InlineData(0, "jusqu’à l’échéance fixée par la modération")]
    public void Notification_StatesMuteDurationInTheLargestWholeUnit(int minutes, string duration)
    {
        var notice = new ChatSanctionNotice { Action = ChatModerationAction.Mute, DurationMinutes = minutes, Reason = "r" };

        Assert.Equal($"Durée : {duration}.\n\nMotif : r", ChatModerationPresentation.Notification(notice).Message);
    }

    [Fact]
    public void PredictionDraft_AcceptsTrimmedNonBlankLinesAsChoices()
    {
        // Lines split on both CRLF and LF; blank and whitespace-only lines are dropped, and the
        // title and each choice are trimmed.
        var error = PredictionDraftValidator.Validate("  Qui gagne ?  ", "Leclerc\r\n\r\n  Norris \n   \nPiastri", out var request);

        Assert.Null(error);
        Assert.Equal("Qui gagne ?", request.Title);
        Assert.Equal(["Leclerc", "Norris", "Piastri"], request.Choices);
    }

    [Fact]
    public void PredictionDraft_RejectsTitlesOutsideOneTo120PrintableCharacters()
    {
        // A whitespace-only title, a 121-character one and one containing a tab are each refused
        // with a message mentioning the title, while 120 characters pass.
        foreach (var title in new[] { "   ", new string('x', 121), "Qui\tgagne ?" })
        {
            Assert.Contains("titre", PredictionDraftValidator.Validate(title, "A\nB", out _));
        }
        Assert.Null(PredictionDraftValidator.Validate(new string('x', 120), "A\nB", out _));
    }

    [Fact]
    public void PredictionDraft_RejectsFewerThanTwoOrMoreThanEightChoices()
    {
        // Dropping the blank line leaves a single choice, below the minimum of two; nine choices
        // exceed eight.
        Assert.Contains("2 à 8", PredictionDraftValidator.Validate("T", "A\n \n", out _));
        Assert.Contains("2 à 8", PredictionDraftValidator.Validate("T", "1\n2\n3\n4\n5\n6\n7\n8\n9", out _));
        Assert.Null(PredictionDraftValidator.Validate("T", "1\n2\n3\n4\n5\n6\n7\n8", out _));
    }

    [Fact]
    public void PredictionDraft_RejectsLongOrControlCharacterChoices()
    {
        // A 61-character choice and a choice with a tab get the same message; 60 characters pass.
        Assert.Contains("60 caractères", PredictionDraftValidator.Validate("T", "A\n" + new string('b', 61), out _));
        Assert.Contains("60 caractères", PredictionDraftValidator.Validate("T", "A\nb\tc", out _));
        Assert.Null(PredictionDraftValidator.Validate("T", "A\n" + new string('b', 60), out _));
    }

    /// <summary>
    /// Choices that differ only in letter case count as duplicates.
    /// </summary>
    [Fact]
    public void PredictionDraft_RejectsChoicesThatDifferOnlyByCase()
        => Assert.Contains("différentes", PredictionDraftValidator.Validate("T", "Norris\nNORRIS", out _));

    [Theory]
    [InlineData("data:text/html;charset=utf-8;base64,")]
    [InlineData("data:text/html;base64,")]
    public void PlayerDocument_IsAllowedOnceAfterPreparation(string prefix)
    {
        // Prepare registers the expected HTML; both data URI prefixes, carrying the base64 of the
        // same UTF-8 bytes, match it.
        var navigation = new PlayerDocumentNavigation();
        var uri = prefix + Convert.ToBase64String("<p>lecteur</p>"u8);
        navigation.Prepare("<p>lecteur</p>");

        Assert.True(navigation.TryAllow(uri, redirected: false));
        // The permission is spent by the first navigation, so the same URI is refused afterwards.
        Assert.False(navigation.TryAllow(uri, redirected: false));
    }

    [Fact]
    public void PlayerDocument_RefusesRedirectsAndUnpreparedDocuments()
    {
        var navigation = new PlayerDocumentNavigation();
        var player = "data:text/html;base64," + Convert.ToBase64String("<p>lecteur</p>"u8);
        var other = "data:text/html;base64," + Convert.ToBase64String("<p>autre</p>"u8);

        // about:blank passes only when it is not reached through a redirect.
        Assert.True(navigation.TryAllow("about:blank", redirected: false));
        Assert.False(navigation.TryAllow("about:blank", redirected: true));
        // Before Prepare the player document is refused.
        Assert.False(navigation.TryAllow(player, redirected: false));

        navigation.Prepare("<p>lecteur</p>");
        // A redirected navigation, different content and any other site are all refused without
        // spending the permission, since the direct navigation that follows still passes.
        Assert.False(navigation.TryAllow(player, redirected: true));
        Assert.False(navigation.TryAllow(other, redirected: false));
        Assert.False(navigation.TryAllow("https://racing-hub.example/", redirected: false));
        Assert.True(navigation.TryAllow(player, redirected: false));
    }

    /// <summary>
    /// Negative counts show 0; thousands take K and millions M with one decimal after a comma,
    /// truncated, so 999,999 gives 999,9K rather than rounding up; 2,000,000,000 shows as 2MM.
    /// </summary>
    [Theory]
    [InlineData(-5, "0")]
    [InlineData(999, "999")]
    [InlineData(1000, "1K")]
    [InlineData(999_999, "999,9K")] // rounds down, never to 1 000K
    [InlineData(1_250_000, "1,2M")]
    [InlineData(2_000_000_000, "2MM")]
    public void CompactCount_AbbreviatesWithOneDecimalRoundedDown(long count, string expected)
        => Assert.Equal(expected, CompactCountFormatter.Format(count));
}
