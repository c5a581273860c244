/*
 * Lets a user frame an avatar image in a crop viewport by dragging it, zooming with a slider and
 * rotating it in quarter turns, and exposes the resulting zoom, offsets and rotation as public
 * properties. LoadAsync must run first to decode the bytes into the preview brush. Each
 * interaction then changes the offset or rotation state and calls UpdatePreview, which rebuilds
 * PreviewTransform from that state. Offsets are kept in -1..1 and are scaled by the zoom only when
 * they are drawn.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace FenmeNex.Client.Views.ControlCenter;

public sealed partial class AvatarCropDialog : ContentDialog
{
    /// <summary>
    /// Id of the pointer captured on press; null means no drag is active, and moves or releases
    /// from any other pointer are ignored.
    /// </summary>
    private uint? _pointerId;
    private Point _lastPoint;
    private float _offsetX;
    private float _offsetY;

    public float CropZoom => (float)ZoomSlider.Value;
    public float CropOffsetX => _offsetX;
    public float CropOffsetY => _offsetY;
    public int CropRotationDegrees { get; private set; }

    public AvatarCropDialog()
    {
        InitializeComponent();
    }

    public async Task LoadAsync(byte[] bytes)
    {
        using var stream = new InMemoryRandomAccessStream();
        using (var writer = new DataWriter(stream))
        {
            writer.WriteBytes(bytes);
            await writer.StoreAsync();
            // Detaching keeps the stream open when the writer is disposed, so it can be rewound
            // and read by the image.
            writer.DetachStream();
        }
        stream.Seek(0);
        // Only a width is set, so the image decodes 1200 pixels wide and keeps its aspect ratio.
        BitmapImage image = new() { DecodePixelWidth = 1200 };
        await image.SetSourceAsync(stream);
        PreviewBrush.ImageSource = image;
        UpdatePreview();
    }

    private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        _pointerId = e.Pointer.PointerId;
        _lastPoint = e.GetCurrentPoint(CropViewport).Position;
        CropViewport.CapturePointer(e.Pointer);
        e.Handled = true;
    }

    private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (_pointerId != e.Pointer.PointerId)
        {
            return;
        }

        Point point = e.GetCurrentPoint(CropViewport).Position;
        // Pixels of drag per unit of offset, with a floor of 42. At zoom 1 a 42-pixel drag moves
        // the offset by a full 1; at zoom 2 it takes 192 pixels.
        double scale = Math.Max(42, 150 * (CropZoom - 1) + 42);
        _offsetX = Math.Clamp(_offsetX - (float)((point.X - _lastPoint.X) / scale), -1, 1);
        _offsetY = Math.Clamp(_offsetY - (float)((point.Y - _lastPoint.Y) / scale), -1, 1);
        _lastPoint = point;
        UpdatePreview();
        e.Handled = true;
    }

    private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (_pointerId != e.Pointer.PointerId)
        {
            return;
        }

        CropViewport.ReleasePointerCapture(e.Pointer);
        _pointerId = null;
        e.Handled = true;
    }

    private void OnZoomChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Skips the update while PreviewTransform is still null, as it can be while the XAML is
        // loading.
        if (PreviewTransform is not null)
        {
            UpdatePreview();
        }
    }

    private void OnRotateLeft(object sender, RoutedEventArgs e)
    {
        // Adding 270 modulo 360 steps 0, 270, 180, 90, 0. The offsets reset because they were set
        // against the old orientation.
        CropRotationDegrees = (CropRotationDegrees + 270) % 360;
        _offsetX = _offsetY = 0;
        UpdatePreview();
    }

    private void OnReset(object sender, RoutedEventArgs e)
    {
        CropRotationDegrees = 0;
        _offsetX = _offsetY = 0;
        ZoomSlider.Value = 1;
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        // An offset of ±1 maps to ±limit; limit is 0.14 at zoom 1 and 1.14 at zoom 3. The negation
        // makes the image follow the drag, since dragging right lowers the offset.
        double limit = (CropZoom - 1) / 2f + 0.14;
        PreviewTransform.ScaleX = PreviewTransform.ScaleY = CropZoom;
        PreviewTransform.Rotation = CropRotationDegrees;
        PreviewTransform.TranslateX = -_offsetX * limit;
        PreviewTransform.TranslateY = -_offsetY * limit;
    }
}
