/*
 * Turns driver and constructor standings into display rows for a championship list, formatting
 * French labels for points and wins. Driver rows prefer an image packaged with the app when the
 * code is in the bundled set, falling back to the remote headshot; constructor rows use only the
 * logo URL. All images go through CreateSafeImage, and whenever it yields null the row shows its
 * initials instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using FenmeNex.Contracts.Championship;

namespace FenmeNex.Client.Views.ControlCenter.Championship;

public sealed class ChampionshipEntryViewModel
{
    /// <summary>Codes pilotes livrés dans l'installateur sous <c>Assets/Drivers/{CODE}.png</c>.</summary>
    private static readonly HashSet<string> BundledDriverCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "ALB", "ALO", "ANT", "BEA", "BOR", "BOT", "COL", "GAS", "HAM", "HUL", "LAW", "LEC",
        "LIN", "NOR", "OCO", "PER", "PIA", "RUS", "SAI", "STR", "TSU", "VER",
    };

    public int Position { get; set; }
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public string Initials { get; set; } = "";
    public string PointsText { get; set; } = "";
    public string WinsText { get; set; } = "";
    public string ColorHex { get; set; } = "7C8799";
    public bool IsTeam { get; set; }
    public bool IsVip { get; set; }
    public string EasterEggKeys { get; set; } = "";

    /// <summary>Écuries : fond neutre. Pilotes : couleur de l'écurie.</summary>
    public string AvatarBackgroundHex => IsTeam ? "E9EDF3" : ColorHex;
    public ImageSource? ImageSource { get; set; }
    public ImageSource? RankImageSource { get; set; }
    public int PositionChange { get; set; }

    /// <summary>
    /// The sign decides the text: 3 gives "+3", -2 gives "−2" with a typographic minus, and 0 gives
    /// an empty string.
    /// </summary>
    public string ChangeText => PositionChange > 0 ? $"+{PositionChange}" :
        PositionChange < 0 ? $"−{Math.Abs(PositionChange)}" : "";

    /// <summary>
    /// Zero also maps to the green value, but ChangeText is empty then, so nothing is drawn.
    /// </summary>
    public string ChangeColorHex => PositionChange < 0 ? "FF6B65" : "48D597";

    public Visibility InitialsVisibility => ImageSource is null ? Visibility.Visible : Visibility.Collapsed;

    public static ChampionshipEntryViewModel From(DriverStanding entry) => new()
    {
        Position      = entry.Position,
        Title         = entry.FullName,
        Subtitle      = $"{entry.Code}  ·  {entry.TeamName}",
        Initials      = entry.Code,
        PointsText    = $"{entry.Points:0.#} PTS",
        WinsText      = entry.Wins == 1 ? "1 victoire" : $"{entry.Wins} victoires",
        ColorHex      = entry.TeamColorHex,
        ImageSource   = CreateBundledDriverImage(entry.Code) ?? CreateSafeImage(entry.HeadshotUrl),
        PositionChange = entry.PositionChange,
    };

    public static ChampionshipEntryViewModel From(ConstructorStanding entry)
    {
        // Takes the first letter of the first two words, so "Red Bull Racing" gives "RB"; a
        // one-word name gives one letter and an empty name gives "".
        var initials = string.Concat(entry.Name.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .Select(word => char.ToUpperInvariant(word[0])));
        return new ChampionshipEntryViewModel
        {
            Position      = entry.Position,
            Title         = entry.Name,
            Subtitle      = "Championnat constructeurs",
            Initials      = initials,
            PointsText    = $"{entry.Points:0.#} PTS",
            WinsText      = entry.Wins == 1 ? "1 victoire" : $"{entry.Wins} victoires",
            ColorHex      = entry.ColorHex,
            IsTeam        = true,
            ImageSource   = CreateSafeImage(entry.LogoUrl),
            PositionChange = entry.PositionChange,
        };
    }

    private static ImageSource? CreateSafeImage(string? value)
    {
        // Only absolute https or ms-appx URIs pass; http, file and relative values return null.
        if (string.IsNullOrWhiteSpace(value) || !Uri.TryCreate(value, UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != "ms-appx"))
        {
            return null;
        }

        try
        {
            return new BitmapImage(uri);
        }
        catch (Exception ex)
        {
            // A failed construction is logged and the row falls back to its initials.
            App.WriteDiagnostic("Championship.Image", ex);
            return null;
        }
    }

    private static ImageSource? CreateBundledDriverImage(string? code)
    {
        // A null code becomes empty and fails the lookup; trimming and uppercasing make the file
        // name match the set entry, e.g. " ver" loads VER.png.
        var upper = code?.Trim().ToUpperInvariant() ?? "";
        if (!BundledDriverCodes.Contains(upper))
        {
            return null;
        }

        return CreateSafeImage($"ms-appx:///Assets/Drivers/{upper}.png");
    }
}
