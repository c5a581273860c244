/*
 * Fills a podium card from a ChampionshipEntryViewModel and animates it through the composition
 * layer. SetEntry collapses the card when the entry is null. Otherwise it copies text, images and
 * brushes onto named elements and picks badge and pedestal tints by rank. AnimateEntrance slides
 * the card up and fades it in after a caller-supplied delay, and the pointer handlers enlarge the
 * card slightly on hover and shrink it back.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using System.Numerics;
using FenmeNex.Client.Converters;

namespace FenmeNex.Client.Views.ControlCenter.Championship;

public sealed partial class PodiumCard : UserControl
{
    public PodiumCard()
    {
        InitializeComponent();
    }
    public void SetEntry(ChampionshipEntryViewModel? entry, int rank)
    {
        Visibility = entry is null ? Visibility.Collapsed : Visibility.Visible;

        // Returning early on null leaves the previous entry's text and images in place while the
        // card is collapsed.
        if (entry is null)
            return;

        RankText.Text = rank.ToString();
        TitleText.Text = entry.Title;
        VipBadge.Visibility = entry.IsVip ? Visibility.Visible : Visibility.Collapsed;
        PodiumEasterEggBadges.Keys = entry.EasterEggKeys;
        SubtitleText.Text = entry.Subtitle;
        InitialsText.Text = entry.Initials;
        PointsText.Text = entry.PointsText;
        WinsText.Text = entry.WinsText;
        ChangeText.Text = entry.ChangeText;
        ChangeText.Foreground = (Brush)new HexToBrushConverter().Convert(entry.ChangeColorHex, typeof(Brush), null!, "")!;
        AvatarBackground.Background = (Brush)new HexToBrushConverter().Convert(entry.AvatarBackgroundHex, typeof(Brush), null!, "")!;
        InitialsText.Visibility = entry.InitialsVisibility;
        AvatarImage.Source = entry.ImageSource;
        ExperienceRankImage.Source = entry.RankImageSource;
        ExperienceRankImage.Visibility = entry.RankImageSource is null ? Visibility.Collapsed : Visibility.Visible;

        // Only ranks 1 and 2 get their own tints. Every other value, including 3, 0 or a negative
        // rank, falls through to the third tint.
        RankBadge.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(rank switch
        {
            1 => Color.FromArgb(75, 255, 214, 10),
            2 => Color.FromArgb(55, 205, 214, 224),
            _ => Color.FromArgb(55, 205, 127, 50)
        });

        Pedestal.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(rank switch
        {
            1 => Color.FromArgb(210, 224, 183, 32),
            2 => Color.FromArgb(190, 167, 180, 196),
            _ => Color.FromArgb(190, 177, 104, 63),
        });

        TrophyIcon.Opacity = rank == 1 ? 0.95 : 0.42;
    }

    public void AnimateEntrance(TimeSpan delay)
    {
        // Translation has to be enabled on Card before its visual's "Translation" property can be
        // animated.
        ElementCompositionPreview.SetIsTranslationEnabled(Card, true);

        var visual = ElementCompositionPreview.GetElementVisual(Card);
        var compositor = visual.Compositor;

        // With these control points, the curve rises steeply at first and flattens near the end,
        // so motion starts fast and settles gently.
        var easing = compositor.CreateCubicBezierEasingFunction(
            new Vector2(0.16f, 0.82f),
            new Vector2(0.20f, 1.00f));

        var translation = compositor.CreateVector3KeyFrameAnimation();
        // The card starts 22 pixels below its resting place and fully transparent. Both animations
        // share the delay, but the fade finishes 100 ms before the 520 ms slide.
        translation.InsertKeyFrame(0f, new Vector3(0f, 22f, 0f));
        translation.InsertKeyFrame(1f, Vector3.Zero, easing);
        translation.DelayTime = delay;
        translation.Duration = TimeSpan.FromMilliseconds(520);

        var opacity = compositor.CreateScalarKeyFrameAnimation();
        opacity.InsertKeyFrame(0f, 0f);
        opacity.InsertKeyFrame(1f, 1f, easing);
        opacity.DelayTime = delay;
        opacity.Duration = TimeSpan.FromMilliseconds(420);

        visual.StartAnimation("Translation", translation);
        visual.StartAnimation("Opacity", opacity);
    }

    private void OnPointerEntered(object sender, PointerRoutedEventArgs e)
        => AnimateScale(1.025f);

    private void OnPointerExited(object sender, PointerRoutedEventArgs e)
        => AnimateScale(1.0f);

    private void AnimateScale(float target)
    {
        var visual = ElementCompositionPreview.GetElementVisual(Card);
        // The center point is recomputed from the current size on every call, so scaling stays
        // centered even after the card is resized.
        visual.CenterPoint = new Vector3((float)Card.ActualWidth / 2f, (float)Card.ActualHeight / 2f, 0f);

        var scale = visual.Compositor.CreateVector3KeyFrameAnimation();
        // There is only an end keyframe, so each animation starts from the current scale. Leaving
        // mid-grow therefore shrinks back smoothly from wherever the card is.
        scale.InsertKeyFrame(1f, new Vector3(target, target, 1f));
        scale.Duration = TimeSpan.FromMilliseconds(180);

        visual.StartAnimation("Scale", scale);
    }
}
