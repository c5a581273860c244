/*
 * Gives a window a dark-tinted desktop acrylic backdrop whose strength can change at any time. A
 * controller is created only when a target connects on a system that supports acrylic, and it is
 * disposed when that target disconnects. SetDarkness stores the value and reapplies the tint to a
 * live controller; with no controller, the value waits for the next connection.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace FenmeNex.Client.Native;

/// <summary>
/// Desktop acrylic ("verre") whose dark tint the user can choose; without acrylic support the
/// window keeps its plain background.
/// </summary>
internal sealed partial class GlassBackdrop : SystemBackdrop
{
    private DesktopAcrylicController? _controller;

    public double Darkness { get; private set; } = 0.08;

    public void SetDarkness(double darkness)
    {
        // The value becomes the tint opacity, so it is clamped to 0..1; for example, 1.4 becomes
        // 1.
        Darkness = Math.Clamp(darkness, 0, 1);
        if (_controller is not null)
        {
            ApplyTint(_controller);
        }
    }

    protected override void OnTargetConnected(ICompositionSupportsSystemBackdrop connectedTarget, XamlRoot xamlRoot)
    {
        base.OnTargetConnected(connectedTarget, xamlRoot);
        if (!DesktopAcrylicController.IsSupported())
        {
            return;
        }
        // A controller left from an earlier connection is released before it is replaced.
        _controller?.Dispose();
        _controller = new DesktopAcrylicController();
        ApplyTint(_controller);
        _controller.SetSystemBackdropConfiguration(GetDefaultSystemBackdropConfiguration(connectedTarget, xamlRoot));
        _controller.AddSystemBackdropTarget(connectedTarget);
    }

    protected override void OnTargetDisconnected(ICompositionSupportsSystemBackdrop disconnectedTarget)
    {
        base.OnTargetDisconnected(disconnectedTarget);
        if (_controller is null)
        {
            return;
        }
        _controller.RemoveSystemBackdropTarget(disconnectedTarget);
        _controller.Dispose();
        _controller = null;
    }

    private void ApplyTint(DesktopAcrylicController controller)
    {
        controller.TintColor = Color.FromArgb(255, 8, 8, 11);
        controller.TintOpacity = (float)Darkness;
        // Luminosity follows darkness with a 0.1 offset, capped at 1: darkness 0.08 gives 0.18,
        // and 0.95 gives 1.
        controller.LuminosityOpacity = (float)Math.Min(1, 0.1 + Darkness);
        controller.FallbackColor = Color.FromArgb(255, 18, 18, 22);
    }
}
