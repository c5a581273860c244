/*
 * Turns one LeaderboardEntry into display-ready values for a leaderboard row. CreateAsync builds
 * the avatar image once and stores it in AvatarImage; every other property is recomputed from
 * Source each time it is read. Build instances through CreateAsync, because an object initializer
 * alone leaves AvatarImage null, and then the row shows initials instead. ToPodiumEntry copies the
 * same values into a ChampionshipEntryViewModel for the podium cards.
 */
using FenmeNex.Contracts.Experience;
using FenmeNex.Client.Services.Experience;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Google.Protobuf;
using System.Security.Cryptography;
namespace FenmeNex.Client.Views.ControlCenter.Championship;

public sealed class ExperienceLeaderboardEntryViewModel
{
    public LeaderboardEntry Source { get; set; } = new();
    public static async Task<ExperienceLeaderboardEntryViewModel> CreateAsync(LeaderboardEntry source)
    {
        var vm = new ExperienceLeaderboardEntryViewModel { Source = source };
        // A custom JPEG takes priority over the preset. Its bytes are copied into an in-memory
        // WinRT stream so BitmapImage can decode them, and the copied array is zeroed in finally
        // whether decoding succeeds or throws.
        if (source.CustomAvatarJpeg.Length > 0)
        {
            byte[] bytes = source.CustomAvatarJpeg.ToByteArray();
            try
            {
                using var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream();
                using (var writer = new Windows.Storage.Streams.DataWriter(stream))
                {
                    writer.WriteBytes(bytes);
                    await writer.StoreAsync();
                    // Detaching the stream before the writer is disposed keeps it open for
                    // decoding. Seek(0) then rewinds past the written bytes so the decoder reads
                    // from the start.
                    writer.DetachStream();
                }
                stream.Seek(0);
                var image = new BitmapImage { DecodePixelWidth = 96 };
                await image.SetSourceAsync(stream); vm.AvatarImage = image;
            }
            finally { CryptographicOperations.ZeroMemory(bytes); }
        }
        else
        {
            // Preset values outside 1 to 4 are clamped, so 0 loads avatar-1 and 7 loads avatar-4.
            // The asset path therefore always names one of the four bundled files.
            int avatarPreset = Math.Clamp(source.AvatarPreset, 1, 4);
            vm.AvatarImage = new BitmapImage(new Uri($"ms-appx:///Assets/Avatars/avatar-{avatarPreset}.png")) { DecodePixelWidth = 96 };
        }
        return vm;
    }
    public int Rank => Source.Rank;
    public string Username => Source.Username;
    public string EasterEggKeys => string.Join(',', Source.EasterEggs);
    public int Level => Source.Level;
    public string LevelText => $"NIV. {Source.Level}";
    public string TotalXpText => $"{Source.TotalXp:N0} XP";
    public string Initials => GetInitials(Source.Username);
    public bool IsCurrentUser => Source.IsCurrentUser;
    public string CurrentUserText => IsCurrentUser ? "TOI" : "";
    public string RankName => Source.RankName;
    public Visibility VipVisibility => Source.IsVip ? Visibility.Visible : Visibility.Collapsed;
    public ImageSource? RankImage => ExperienceRankPresentation.Badge(Source.RankKey);
    public Visibility RankVisibility => RankImage is null ? Visibility.Collapsed : Visibility.Visible;
    public string CardBackgroundHex => IsCurrentUser ? "3D272E" : "1D1E23";
    public string CardBorderHex => IsCurrentUser ? "C75C55" : "34363B";
    public ImageSource? AvatarImage { get; private set; }
    public Visibility AvatarVisibility => AvatarImage is null ? Visibility.Collapsed : Visibility.Visible;
    public Visibility InitialsVisibility => AvatarImage is null ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Math.Max keeps the maximum at 1 or more, so an XpForNextLevel of zero cannot produce a
    /// zero-range bar. At maximum level, both the value and the maximum are pinned to 100, which
    /// shows a full bar.
    /// </summary>
    public double ProgressMaximum => Source.MaximumLevel ? 100 : Math.Max(1, Source.XpForNextLevel);
    public double ProgressValue => Source.MaximumLevel ? 100 : Source.XpInLevel;
    /// <summary>
    /// The right-hand figure is the total XP at which the next level is reached. For example,
    /// TotalXp 1500, XpInLevel 300 and XpForNextLevel 1000 give 1500 - 300 + 1000 = 2200.
    /// </summary>
    public string ProgressText => Source.MaximumLevel ? "NIVEAU MAXIMUM" : $"{Source.TotalXp:N0} / {(Source.TotalXp - Source.XpInLevel + Source.XpForNextLevel):N0} XP";

    public ChampionshipEntryViewModel ToPodiumEntry() =>
        new()
        {
            Position = Rank,
            Title = Username,
            Subtitle = IsCurrentUser ? "TON PROFIL MELRALIX" : "PILOTE MELRALIX",
            Initials = Initials,
            PointsText = LevelText,
            WinsText = TotalXpText,
            ColorHex = IsCurrentUser ? "D45A52" : "7C8799",
            ImageSource = AvatarImage,
            RankImageSource = RankImage,
            IsVip = Source.IsVip,
            EasterEggKeys = EasterEggKeys
        };

    /// <summary>
    /// Splits on spaces, dots, hyphens and underscores, dropping empty parts. No parts gives "FV".
    /// One part gives its first one or two characters uppercased, so "max" gives "MA". More parts
    /// give the first character of the first and last parts, so "jean-luc_dupont" gives "JD".
    /// </summary>
    private static string GetInitials(string value)
    {
        string[] parts = value.Split([' ', '.', '-', '_'], StringSplitOptions.RemoveEmptyEntries);
        return parts.Length switch { 0 => "FV", 1 => parts[0][..Math.Min(2, parts[0].Length)].ToUpperInvariant(), _ => $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant() };
    }
}
