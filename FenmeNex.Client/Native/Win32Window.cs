using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace FenmeNex.Client.Native;

/// <summary>
/// Win32 handle and DWM attributes of a WinUI window.
/// </summary>
internal static class Win32Window
{
    private const int DwmWindowCornerPreference = 33; // DWMWA_WINDOW_CORNER_PREFERENCE
    private const int DwmCornerRound = 2; // DWMWCP_ROUND

    public static nint GetHwnd(Window window) => WindowNative.GetWindowHandle(window);

    /// <summary>
    /// Rounded corners on Windows 11 (earlier versions ignore the attribute).
    /// </summary>
    public static void EnableDwmCornerRounding(nint hwnd)
    {
        // Passed by ref because the API reads the value through a pointer; the size passed is
        // sizeof(int), 4 bytes.
        var preference = DwmCornerRound;
        // The HRESULT is discarded, so a rejected attribute leaves the default corners and does
        // not throw.
        _ = DwmSetWindowAttribute(hwnd, DwmWindowCornerPreference, ref preference, sizeof(int));
    }

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);
}
