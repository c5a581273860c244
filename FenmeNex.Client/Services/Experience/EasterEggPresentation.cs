using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenmeNex.Client.Services.Experience;

public sealed record EasterEgg(string Name, string Description, string Speech);

/// <summary>
/// The easter eggs this client can present (keys as the server sends them). An unknown key is not shown.
/// Badge art: Assets/Badges/EasterEggs/{key}.png; the mascot's 2×2 pose sheet: Assets/Mascot/EasterEggs/{key}.png.
/// </summary>
public static class EasterEggPresentation
{
    /// <summary>
    /// Ordinal comparison, so keys must match the server's spelling and case exactly.
    /// </summary>
    private static readonly Dictionary<string, EasterEgg> Eggs = new(StringComparer.Ordinal)
    {
        ["velocity-pass"] = new("Passe vitesse", "Interagir avec un module pendant une séance en direct.",
            "PASSE VITESSE\nVERROUILLÉE !\nÇA DÉCOIFFE !"),
        ["paddock-insider"] = new("Initié du paddock", "Déverrouiller Paddock Diffusion avec le code secret.",
            "BIENVENUE\nDANS LE PADDOCK,\nINITIÉ !"),
        ["night-owl"] = new("Oiseau de nuit", "Suivre une séance en pleine nuit.",
            "UNE SÉANCE\nEN PLEINE NUIT ?\nRESPECT !"),
        ["full-grid"] = new("Grille complète", "Ouvrir les quatre modules en même temps.",
            "LES QUATRE\nMODULES OUVERTS !\nQUEL COCKPIT !"),
    };

    /// <summary>
    /// Null for any key not in this table; such an egg is not shown.
    /// </summary>
    public static EasterEgg? Find(string key) => Eggs.GetValueOrDefault(key);

    /// <summary>
    /// An unknown key yields an empty bitmap rather than null, so callers always receive an
    /// ImageSource. An asset path is only built for a known key.
    /// </summary>
    public static ImageSource Badge(string key) => Eggs.ContainsKey(key)
        ? new BitmapImage(new Uri($"ms-appx:///Assets/Badges/EasterEggs/{key}.png"))
        : new BitmapImage();
}
