using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenmeNex.Client.Services.Experience;

/// <summary>
/// Badge art of the experience ranks (Assets/Badges/Ranks/{key}.png); no badge for an unknown key.
/// </summary>
public static class ExperienceRankPresentation
{
    private static readonly HashSet<string> RankKeys = new(StringComparer.Ordinal)
    {
        "pitlane-warrior", "sim-driver", "paddock-partner", "race-retiree",
    };

    /// <summary>
    /// Unlike the easter egg badges, an unknown key returns null here, not an empty image. Matching
    /// is ordinal and case-sensitive.
    /// </summary>
    public static ImageSource? Badge(string rankKey) => RankKeys.Contains(rankKey)
        ? new BitmapImage(new Uri($"ms-appx:///Assets/Badges/Ranks/{rankKey}.png"))
        : null;
}
