using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

namespace FenmeNex.Client.Native;

/// <summary>
/// The Melralix icon and dark caption on every window.
/// </summary>
internal static class WindowBrand
{
    private static readonly string IconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Brand", "melralix.ico");

    public static void Apply(Window window)
    {
        // The icon is optional. If the file is missing, the window keeps its default icon.
        if (File.Exists(IconPath))
        {
            window.AppWindow.SetIcon(IconPath);
        }
        window.AppWindow.TitleBar.PreferredTheme = TitleBarTheme.Dark;
    }
}
