/*
 * Builds an animated wordmark: on load it creates one grid per letter of an eight-letter word,
 * each stacking a red text block under a hidden white copy, and drives a single looping storyboard
 * that sweeps a pulse across the letters in turn. Each pulse fades the white copy in and scales
 * the letter up, then back. The storyboard is shared state, rebuilt on every load and stopped and
 * dropped on unload.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.ViewManagement;
using Color = Windows.UI.Color;

namespace FenmeNex.Client.Controls;

public sealed partial class MelralixBrand : UserControl
{
    /// <summary>
    /// Holds every letter animation; null before the first load and after unload.
    /// </summary>
    private Storyboard? _motion;

    public static readonly DependencyProperty LogoSizeProperty = DependencyProperty.Register(
        nameof(LogoSize), typeof(double), typeof(MelralixBrand), new PropertyMetadata(34d));
    public static readonly DependencyProperty WordmarkSizeProperty = DependencyProperty.Register(
        nameof(WordmarkSize), typeof(double), typeof(MelralixBrand), new PropertyMetadata(19d));
    public static readonly DependencyProperty LetterSpacingProperty = DependencyProperty.Register(
        nameof(LetterSpacing), typeof(int), typeof(MelralixBrand), new PropertyMetadata(110));
    public static readonly DependencyProperty BrandSpacingProperty = DependencyProperty.Register(
        nameof(BrandSpacing), typeof(double), typeof(MelralixBrand), new PropertyMetadata(9d));

    public MelralixBrand() => InitializeComponent();
    public double LogoSize { get => (double)(GetValue(LogoSizeProperty)); set => SetValue(LogoSizeProperty, value); }
    public double WordmarkSize { get => (double)(GetValue(WordmarkSizeProperty)); set => SetValue(WordmarkSizeProperty, value); }
    public int LetterSpacing { get => (int)(GetValue(LetterSpacingProperty)); set => SetValue(LetterSpacingProperty, value); }
    public double BrandSpacing { get => (double)(GetValue(BrandSpacingProperty)); set => SetValue(BrandSpacingProperty, value); }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Stopping and clearing first keeps a repeated load from stacking a second set of letters
        // and animations.
        _motion?.Stop(); Letters.Children.Clear();
        _motion = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };
        for (var index = 0; index < 8; index++)
        {
            var motion = new CompositeTransform();
            // Each side gets WordmarkSize * LetterSpacing / 2000, so the gap between letters is
            // size * spacing / 1000; with defaults 19 * 110 / 2000 = 1.045 per side.
            var letter = new Grid { RenderTransformOrigin = new Point(.5, .5), RenderTransform = motion, Margin = new(WordmarkSize * LetterSpacing / 2000d, 0, WordmarkSize * LetterSpacing / 2000d, 0) };
            letter.Children.Add(Letter(ColorHelper.FromArgb(255, 225, 6, 0), index));
            var highlight = Letter(Colors.White, index); highlight.Opacity = 0;
            letter.Children.Add(highlight);
            Letters.Children.Add(letter);
            // Letter i starts at i * 0.38 s; the last (index 7) ends at 3.04 s, leaving a 0.22 s
            // pause before the 3.26 s cycle repeats.
            const double step = .38, cycle = 3.26; var start = index * step;
            AddPulse(highlight, "Opacity", 0, 1, start, step, cycle);
            AddPulse(motion, "ScaleX", 1, 1.2, start, step, cycle);
            AddPulse(motion, "ScaleY", 1, 1.2, start, step, cycle);
        }
        // With system animations off, the letters stay static red.
        if (new UISettings().AnimationsEnabled) _motion.Begin();
    }
    private void AddPulse(DependencyObject target, string property, double resting, double peak, double start, double step, double cycle)
    {
        var animation = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromSeconds(cycle) };
        void Frame(double time, double value)
        {
            animation.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(time)), Value = value, EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } });
        }
        // Hold resting until start (skipped at 0 to avoid a duplicate frame), peak from 38% to 62%
        // of step, rest at step end, then hold to cycle so every animation loops together; index 2
        // peaks 0.9044–0.9956 s and rests at 1.14 s.
        Frame(0, resting); if (start > 0) Frame(start, resting); Frame(start + step * .38, peak); Frame(start + step * .62, peak); Frame(start + step, resting); Frame(cycle, resting);
        // Depends on OnLoaded having created the storyboard.
        Storyboard.SetTarget(animation, target); Storyboard.SetTargetProperty(animation, property); _motion!.Children.Add(animation);
    }
    private void OnUnloaded(object sender, RoutedEventArgs e) { _motion?.Stop(); _motion = null; Letters.Children.Clear(); }
    /// <summary>
    /// Index must lie in 0–7.
    /// </summary>
    private TextBlock Letter(Color color, int index) => new()
    {
        Text = "MELRALIX"[index].ToString(),
        FontFamily = (FontFamily)Application.Current.Resources["MelralixCardTitleFont"],
        FontSize = WordmarkSize, FontWeight = FontWeights.SemiBold,
        Foreground = new SolidColorBrush(color)
    };
}
