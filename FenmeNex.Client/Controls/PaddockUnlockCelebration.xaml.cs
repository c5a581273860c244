/*
 * Plays a mascot overlay: either a fixed celebration built from six pose images, or an easter-egg
 * reaction cut from a four-cell sprite sheet. Both public entry points first call Stop and then
 * store a fresh CancellationTokenSource in _lifetime, and each later step watches that token.
 * Cleanup calls Stop only while _lifetime still holds the same source, so an older run never tears
 * down a newer one. Loaded poses are cached as tasks and dropped after a failure, so a later call
 * retries the load.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using FenmeNex.Client.Services.Experience;
using Windows.Graphics.Imaging;
using Windows.Storage;

namespace FenmeNex.Client.Controls;

public sealed partial class PaddockUnlockCelebration : UserControl
{
    /// <summary>
    /// Each pair is a pose index into the six loaded frames and how long it stays on screen.
    /// Indices must stay below 6, and the whole sequence runs 1610 + 1760 + 3000 = 6370 ms before
    /// the fade-out.
    /// </summary>
    private static readonly (int Frame, int DelayMs)[] Sequence =
    [
        (0, 450), (1, 180), (2, 800), (1, 180),
        (3, 240), (4, 260), (3, 160), (5, 260), (3, 160), (4, 260), (3, 160), (5, 260),
        (3, 3000)
    ];

    /// <summary>
    /// Shared across celebrations so the pose files are read only once, and set back to null when a
    /// run fails.
    /// </summary>
    private Task<WriteableBitmap[]>? _preload;
    private Storyboard? _animation;
    private CancellationTokenSource? _lifetime;
    /// <summary>
    /// Stores the load task rather than its result, so a repeat call for the same key awaits the
    /// same load.
    /// </summary>
    private readonly Dictionary<string, Task<WriteableBitmap[]>> _eggPoses = new();

    public PaddockUnlockCelebration()
    {
        InitializeComponent();
        // Unloading cancels any pending delays and hides the overlay.
        Unloaded += (_, _) => Stop();
    }

    public async Task ShowCelebrationAsync()
    {
        Stop();
        SpeechText.Text = "TU AS DÉBLOQUÉ\nUN SECRET...\nPRÊT POUR LA F1 ?";
        SpeechIcon.Source = new BitmapImage(new Uri("ms-appx:///Assets/Mascot/f1-car-pixel.png"));
        SpeechIcon.Width = SpeechIcon.Height = 62;
        SpeechIcon.Margin = new Thickness(181, 16, 0, 0);
        var lifetime = new CancellationTokenSource();
        _lifetime = lifetime;
        var token = lifetime.Token;
        try
        {
            // The ??= starts a load only on the first call or after a reset. The check after the
            // await drops this run if Stop or a newer call cancelled it during loading.
            var poses = await (_preload ??= LoadPosesAsync());
            token.ThrowIfCancellationRequested();
            MascotFrame.Source = poses[0];
            Visibility = Visibility.Visible;
            var enter = new Storyboard();
            Fade(enter, this, 0, 1);
            _animation = enter;
            enter.Begin();
            foreach (var (frame, delay) in Sequence)
            {
                token.ThrowIfCancellationRequested();
                MascotFrame.Source = poses[frame];
                // On cancellation Task.Delay throws OperationCanceledException, which the catch
                // below swallows, leaving the state that Stop set.
                await Task.Delay(delay, token);
            }
            var exit = new Storyboard();
            Fade(exit, this, 1, 0);
            // Hides the control when the fade ends, unless a newer run has already replaced
            // _lifetime.
            exit.Completed += (_, _) => { if (ReferenceEquals(_lifetime, lifetime)) Stop(); };
            _animation = exit;
            exit.Begin();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            _preload = null;
            System.Diagnostics.Trace.TraceError($"Mascot pose load failed: {ex}");
            if (ReferenceEquals(_lifetime, lifetime)) Stop();
        }
    }

    private static async Task<WriteableBitmap[]> LoadPosesAsync()
    {
        var frames = new WriteableBitmap[6];
        for (var index = 0; index < frames.Length; index++)
        {
            var file = await StorageFile.GetFileFromPathAsync(Path.Combine(AppContext.BaseDirectory, "Assets", "Mascot", "PaddockUnlock", "FlagReaction", $"pose-{index + 1}.png"));
            using (var stream = await file.OpenReadAsync())
            {
                // The 1x1 size is only a placeholder until SetSourceAsync loads the decoded image.
                var bitmap = new WriteableBitmap(1, 1);
                await bitmap.SetSourceAsync(stream);
                frames[index] = bitmap;
            }
        }
        return frames;
    }

    public async Task<bool> ShowEggAsync(string key)
    {
        var egg = EasterEggPresentation.Find(key);
        // An unknown key returns false before Stop, so anything already playing keeps running.
        if (egg is null) return false;
        Stop();
        var lifetime = new CancellationTokenSource();
        _lifetime = lifetime;
        try
        {
            if (!_eggPoses.TryGetValue(key, out var loadPoses)) _eggPoses[key] = loadPoses = LoadEggPosesAsync(key);
            var poses = await loadPoses;
            lifetime.Token.ThrowIfCancellationRequested();
            SpeechText.Text = egg.Speech;
            SpeechIcon.Source = EasterEggPresentation.Badge(key);
            SpeechIcon.Width = SpeechIcon.Height = 40;
            SpeechIcon.Margin = new Thickness(198, 27, 0, 0);
            MascotFrame.Source = poses[0];
            Visibility = Visibility.Visible; Opacity = 1;
            // Alternates frames every 190 ms, which is 6 × 190 = 1140 ms. It then holds for 2.5 s
            // and waits 260 ms so the 250 ms fade can finish.
            foreach (var frame in new[] { 0, 1, 2, 3, 2, 3 })
            {
                MascotFrame.Source = poses[frame];
                await Task.Delay(190, lifetime.Token);
            }
            await Task.Delay(2500, lifetime.Token);
            var exit = new Storyboard();
            Fade(exit, this, 1, 0);
            _animation = exit;
            exit.Begin();
            await Task.Delay(260, lifetime.Token);
            return true;
        }
        catch (OperationCanceledException) { return false; }
        catch (Exception exception)
        {
            // Evicting the failed task lets the next call for this key try loading again.
            _eggPoses.Remove(key);
            App.WriteDiagnostic("EasterEgg.Animation", exception);
            return false;
        }
        finally { if (ReferenceEquals(_lifetime, lifetime)) Stop(); }
    }

    private static async Task<WriteableBitmap[]> LoadEggPosesAsync(string key)
    {
        var frames = new WriteableBitmap[4];
        var file = await StorageFile.GetFileFromPathAsync(Path.Combine(AppContext.BaseDirectory, "Assets", "Mascot", "EasterEggs", $"{key}.png"));
        using var stream = await file.OpenReadAsync();
        var decoder = await BitmapDecoder.CreateAsync(stream);
        // Integer halving: a 257×200 sheet gives 128×100 cells and ignores the last pixel column.
        var width = decoder.PixelWidth / 2; var height = decoder.PixelHeight / 2;
        for (var index = 0; index < frames.Length; index++)
        {
            // Index 0–3 maps to column index % 2 and row index / 2. Index 3 is therefore the
            // bottom-right cell at (width, height).
            var transform = new BitmapTransform { Bounds = new BitmapBounds { X = (uint)(index % 2) * width, Y = (uint)(index / 2) * height, Width = width, Height = height }, InterpolationMode = BitmapInterpolationMode.NearestNeighbor };
            var pixels = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);
            // The bitmap is created at SpriteFrameRegistration.Size square, the size whose pixel
            // buffer receives the bytes returned by Register.
            var registered = SpriteFrameRegistration.Register(pixels.DetachPixelData(), (int)width, (int)height); var bitmap = new WriteableBitmap(SpriteFrameRegistration.Size, SpriteFrameRegistration.Size);
            // Invalidate is needed so the bitmap redraws after its pixel buffer is written
            // directly.
            using var output = bitmap.PixelBuffer.AsStream(); await output.WriteAsync(registered); bitmap.Invalidate(); frames[index] = bitmap;
        }
        return frames;
    }

    public void Stop()
    {
        // Cancelling before disposing lets pending delays observe cancellation. The interrupted
        // run then sees that _lifetime no longer matches and skips its own Stop.
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        _animation?.Stop();
        _animation = null;
        Visibility = Visibility.Collapsed;
        Opacity = 0;
    }

    /// <summary>
    /// Only appends a 250 ms Opacity animation; the caller begins the storyboard.
    /// </summary>
    private static void Fade(Storyboard storyboard, DependencyObject target, double from, double to)
    {
        var animation = new DoubleAnimation { From = from, To = to, Duration = TimeSpan.FromMilliseconds(250) };
        Storyboard.SetTarget(animation, target);
        Storyboard.SetTargetProperty(animation, "Opacity");
        storyboard.Children.Add(animation);
    }
}
