/*
 * A toggle switch control that keeps its state in the IsOn dependency property. Tap, Enter or
 * Space go through Toggle, which flips IsOn only while enabled and then raises Toggled. Any change
 * to IsOn, including one made from code, runs UpdateVisual with animation. UpdateVisual recolors
 * the track and thumb, swaps the thumb icon, updates the accessibility status and tooltip, and
 * slides the thumb through its composition Translation. Hovering scales the whole root separately.
 */
using System;
using System.Numerics;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.System;

namespace FenmeNex.Client.Controls;
public sealed partial class MelralixSwitch : UserControl
{
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(MelralixSwitch), new PropertyMetadata(false, OnIsOnChanged));
    public MelralixSwitch()
    {
        InitializeComponent();
        // Loaded applies the current state without animation, so an IsOn value set before loading
        // appears at once instead of sliding.
        Loaded += (_, _) => UpdateVisual(false);
    }
    public bool IsOn { get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
    public event EventHandler<bool>? Toggled;
    private static void OnIsOnChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) => ((MelralixSwitch)sender).UpdateVisual(true);
    private void OnTapped(object sender, TappedRoutedEventArgs e) => Toggle();
    private void OnKeyDown(object sender, KeyRoutedEventArgs e) { if (e.Key is VirtualKey.Enter or VirtualKey.Space) { Toggle(); e.Handled = true; } }
    /// <summary>
    /// Disabled switches ignore input. Toggled fires after IsOn is updated, so handlers see the new
    /// value; setting IsOn from code does not raise Toggled.
    /// </summary>
    private void Toggle() { if (!IsEnabled) return; IsOn = !IsOn; Toggled?.Invoke(this, IsOn); }
    private void UpdateVisual(bool animated)
    {
        if (Thumb is null || Track is null)
            return;
        Track.Background = new SolidColorBrush(IsOn ? ColorHelper.FromArgb(180, 130, 34, 43) : ColorHelper.FromArgb(112, 53, 43, 48));
        Track.BorderBrush = new SolidColorBrush(IsOn ? ColorHelper.FromArgb(190, 230, 83, 75) : ColorHelper.FromArgb(70, 255, 255, 255));
        Thumb.Background = new SolidColorBrush(IsOn ? ColorHelper.FromArgb(255, 248, 242, 235) : ColorHelper.FromArgb(255, 37, 33, 39));
        ThumbMark.Source = new SvgImageSource(new Uri(IsOn ? "ms-appx:///Assets/Icons/f1-active.svg" : "ms-appx:///Assets/Icons/f1-inactive.svg"));
        AutomationProperties.SetItemStatus(this, IsOn ? "Activé" : "Désactivé");
        ToolTipService.SetToolTip(this, IsOn ? "Désactiver le module" : "Activer le module");
        // Translation must be enabled on the thumb before the composition animation can drive its
        // Translation property.
        ElementCompositionPreview.SetIsTranslationEnabled(Thumb, true);
        Visual visual = ElementCompositionPreview.GetElementVisual(Thumb);
        // The thumb rests 32 units to the right when on and at 0 when off.
        float x = IsOn ? 32f : 0f;
        Vector3KeyFrameAnimation animation = visual.Compositor.CreateVector3KeyFrameAnimation();
        // The second control point's y of 1.18 exceeds 1, so the easing overshoots before
        // settling.
        var bounce = visual.Compositor.CreateCubicBezierEasingFunction(new Vector2(.18f, .88f), new Vector2(.28f, 1.18f));
        // Without animation, a single key frame over 1 ms moves the thumb effectively at once.
        if (!animated) { animation.InsertKeyFrame(1, new Vector3(x, 0, 0)); animation.Duration = TimeSpan.FromMilliseconds(1); visual.StartAnimation("Translation", animation); return; }
        // With animation, turning on reaches 32.5 at 78% of 220 ms (about 172 ms), then eases back
        // to 32; turning off dips to -0.5 before 0.
        float settle = IsOn ? 32.5f : -0.5f;
        animation.InsertKeyFrame(.78f, new Vector3(settle, 0, 0), bounce);
        animation.InsertKeyFrame(1, new Vector3(x, 0, 0), bounce);
        animation.Duration = TimeSpan.FromMilliseconds(220);
        visual.StartAnimation("Translation", animation);
    }
    private void OnPointerEntered(object sender, PointerRoutedEventArgs e) => AnimateScale(1.045f);
    private void OnPointerExited(object sender, PointerRoutedEventArgs e) => AnimateScale(1.0f);
    /// <summary>
    /// A disabled switch is dimmed to 38% opacity.
    /// </summary>
    private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) => Opacity = IsEnabled ? 1 : .38;
    private void AnimateScale(float target)
    {
        var visual = ElementCompositionPreview.GetElementVisual(SwitchRoot);
        // Scaling pivots at (41, 17) instead of the visual's top-left origin.
        visual.CenterPoint = new Vector3(41, 17, 0);
        var animation = visual.Compositor.CreateVector3KeyFrameAnimation();
        animation.InsertKeyFrame(1, new Vector3(target, target, 1));
        animation.Duration = TimeSpan.FromMilliseconds(180);
        visual.StartAnimation("Scale", animation);
    }
}
