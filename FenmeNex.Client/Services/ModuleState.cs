/*
 * Saved state for one module window: visibility, position (default 80, 80), size and a size
 * preset.
 */
namespace FenmeNex.Client.Services;

public sealed class ModuleState
{
    public bool Visible { get; set; }
    public double X { get; set; } = 80;
    public double Y { get; set; } = 80;
    public double Width { get; set; }
    public double Height { get; set; }
    public ModuleSize Size { get; set; } = ModuleSize.Medium;
}
