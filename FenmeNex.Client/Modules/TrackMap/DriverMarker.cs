/*
 * Holds a driver's dot and label, both as XAML elements and as composition visuals, together with
 * mutable position state that track map code updates.
 */
using FenmeNex.Client.Core.Timing;
using FenmeNex.Contracts.Session;
using Microsoft.UI.Xaml;
using Microsoft.UI.Composition;

namespace FenmeNex.Client.Modules.TrackMap;

internal sealed class DriverMarker
{
    public DriverMarker(Driver driver, FrameworkElement dotElement, FrameworkElement labelElement, Visual dotVisual, Visual labelVisual)
    {
        Driver = driver;
        DotElement = dotElement;
        LabelElement = labelElement;
        DotVisual = dotVisual;
        LabelVisual = labelVisual;
        // A new marker gets its own motion buffer and starts active, but HasPosition stays false
        // until a caller sets it.
        Motion = new();
        IsPositionActive = true;
    }

    public Driver Driver { get; }
    public FrameworkElement DotElement { get; }
    public FrameworkElement LabelElement { get; }
    public Visual DotVisual { get; }
    public Visual LabelVisual { get; }
    public float CurrentX { get; set; }
    public float CurrentY { get; set; }
    public BufferedPosition Motion { get; }
    public bool HasPosition { get; set; }
    public bool IsOut { get; set; }
    public bool IsPositionActive { get; set; }
}
