/*
 * Drives a supporter shop panel. Initialize must supply the gRPC client first, otherwise
 * EnsureLoadedAsync and the link handler do nothing. EnsureLoadedAsync fetches the support status,
 * caches it for five minutes, and sets the button states and labels from it. The link click asks
 * the server for a browser address, checks it, opens it, and clears the cache flag so the next
 * load refetches. Width changes switch the layout between compact and wide, and pointer hover
 * animates the offer card through the composition layer.
 */
using FenmeNex.Contracts.Support;
using Grpc.Core;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using System.Numerics;

namespace FenmeNex.Client.Views.ControlCenter.Shop;

public sealed partial class ShopPanel : UserControl
{
    private SupportService.SupportServiceClient? _client;
    private bool _statusLoaded;
    private DateTimeOffset _statusLoadedAt;
    /// <summary>
    /// Only set by a successful status load, so the subscribe button does nothing until then.
    /// </summary>
    private string _creatorUrl = string.Empty;
    /// <summary>
    /// Stops a second click from starting another link request while the async void handler is
    /// still awaiting.
    /// </summary>
    private bool _linking;

    public ShopPanel() => InitializeComponent();

    public void Initialize(SupportService.SupportServiceClient client)
    {
        _client = client;
    }

    public async Task EnsureLoadedAsync()
    {
        // Skips the request while a loaded status is under five minutes old.
        if ((_statusLoaded && DateTimeOffset.UtcNow - _statusLoadedAt < TimeSpan.FromMinutes(5)) || _client is null)
            return;
        try
        {
            var status = await _client.GetSupportStatusAsync(new GetSupportStatusRequest());
            _statusLoaded = true;
            _statusLoadedAt = DateTimeOffset.UtcNow;
            _creatorUrl = status.CreatorUrl;
            // Both buttons are usable only when the server reports a configured provider.
            SubscribeButton.IsEnabled = LinkButton.IsEnabled = status.ProviderConfigured;
            // Labels are reset on every load before the overrides below, so a VIP or linked label
            // from an earlier load does not stay after the status changes.
            SubscribeButtonText.Text = "DEVENIR VIP";
            LinkButtonText.Text = "LIER PATREON";
            ConfigurationText.Text = status.Message;
            if (status.VipActive)
            {
                SubscribeButtonText.Text = "VIP SUPPORTER ACTIF";
                LinkButtonText.Text = "PATREON LIÉ";
            }
            else if (status.AccountLinked)
                LinkButtonText.Text = "PATREON LIÉ";
        }
        catch (RpcException)
        {
            // A failure leaves _statusLoaded unchanged, so a panel that has never loaded retries
            // on the next call.
            ConfigurationText.Text = "Statut Patreon momentanément indisponible.";
        }
        catch (Exception exception)
        {
            App.WriteDiagnostic("Shop.SupportStatus", exception);
            ConfigurationText.Text = "Impossible de charger le statut Supporter.";
        }
    }

    private async void OnSubscribeClick(object sender, RoutedEventArgs e)
    {
        if (!Uri.TryCreate(_creatorUrl, UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttps || uri.Host != "www.patreon.com" ||
            !string.IsNullOrEmpty(uri.UserInfo))
            return;
        try { await Windows.System.Launcher.LaunchUriAsync(uri); }
        catch (Exception exception) { App.WriteDiagnostic("Shop.OpenPatreon", exception); }
    }

    private async void OnLinkClick(object sender, RoutedEventArgs e)
    {
        if (_linking || _client is null) return;
        _linking = true;
        LinkButton.IsEnabled = false;
        try
        {
            var response = await _client.BeginPatreonLinkAsync(
                new GetSupportStatusRequest());
            // Here the scheme, user-info and path are checked, but the host is not.
            if (!Uri.TryCreate(response.BrowserUrl, UriKind.Absolute, out var uri) ||
                uri.Scheme != Uri.UriSchemeHttps ||
                !string.IsNullOrEmpty(uri.UserInfo) ||
                uri.AbsolutePath != "/support/patreon/link")
                throw new InvalidOperationException("Adresse de liaison invalide.");
            await Windows.System.Launcher.LaunchUriAsync(uri);
            // Forces the next EnsureLoadedAsync to fetch again, so the linked state can appear
            // after the browser step.
            _statusLoaded = false;
            ConfigurationText.Text = "Termine la liaison dans ton navigateur, puis reviens dans la boutique.";
        }
        catch (RpcException)
        {
            ConfigurationText.Text = "Liaison indisponible. Patiente avant de réessayer.";
        }
        catch (Exception exception)
        {
            App.WriteDiagnostic("Shop.LinkPatreon", exception);
            ConfigurationText.Text = "Impossible d'ouvrir la liaison Patreon.";
        }
        finally
        {
            // Runs on success and on both failure paths, so the button always becomes clickable
            // again.
            _linking = false;
            LinkButton.IsEnabled = true;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Jumps to the top with animation disabled, so the panel opens at the start of its
        // content.
        ShopScroller.ChangeView(null, 0, null, true);
        ApplyResponsiveLayout(ActualWidth);
    }

    private void OnPanelSizeChanged(object sender, SizeChangedEventArgs e) =>
        ApplyResponsiveLayout(e.NewSize.Width);

    private void ApplyResponsiveLayout(double width)
    {
        // At a width of, say, 480, compact is true. The second feature and action columns collapse
        // to zero, and the four features stack in rows 0 to 3 of column 0.
        var compact = width < 520;
        LayoutRoot.Padding = new Thickness(0, 0, compact ? 2 : 7, 10);
        OfferCard.Padding = compact ? new Thickness(14) : new Thickness(22, 20, 22, 20);
        OfferCard.Margin = new Thickness(0, compact ? 14 : 20, 0, 0);
        PriceText.FontSize = compact ? 39 : 47;
        PriceDescription.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        OfferIcon.Width = OfferIcon.Height = compact ? 38 : 46;
        Grid.SetRow(ProviderBadge, compact ? 1 : 0);
        ProviderBadge.HorizontalAlignment = compact ? HorizontalAlignment.Left : HorizontalAlignment.Right;
        ProviderBadge.Margin = compact ? new Thickness(0, 7, 0, 0) : new Thickness(0);
        FeatureColumnTwo.Width = compact ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        Place(FeatureBadge, 0, 0);
        Place(FeatureLink, compact ? 1 : 0, compact ? 0 : 1);
        Place(FeatureRenewal, compact ? 2 : 1, 0);
        Place(FeaturePrivacy, compact ? 3 : 1, compact ? 0 : 1);
        ActionColumnTwo.Width = compact ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        Place(SubscribeButton, 0, 0);
        Place(LinkButton, compact ? 1 : 0, compact ? 0 : 1);
    }

    private static void Place(FrameworkElement element, int row, int column)
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
    }

    /// <summary>
    /// Grows the card by 1.2% and lifts it 3 pixels.
    /// </summary>
    private void OnOfferEntered(object sender, PointerRoutedEventArgs e) => AnimateCard(1.012f, -3);

    private void OnOfferExited(object sender, PointerRoutedEventArgs e) => AnimateCard(1.0f, 0);
    private void AnimateCard(float scale, float y)
    {
        // Translation must be enabled on the element before the "Translation" animation below has
        // any effect.
        ElementCompositionPreview.SetIsTranslationEnabled(OfferCard, true);
        var visual = ElementCompositionPreview.GetElementVisual(OfferCard);
        // The center point is recomputed on each call from the current size, so scaling stays
        // centered after resizes.
        visual.CenterPoint = new Vector3((float)OfferCard.ActualWidth / 2, (float)OfferCard.ActualHeight / 2, 0);
        var compositor = visual.Compositor;
        var scaleAnimation = compositor.CreateVector3KeyFrameAnimation();
        // With only a final keyframe, each animation starts from the current value, so leaving
        // mid-hover reverses smoothly.
        scaleAnimation.InsertKeyFrame(1, new Vector3(scale, scale, 1));
        scaleAnimation.Duration = TimeSpan.FromMilliseconds(180);
        var lift = compositor.CreateVector3KeyFrameAnimation();
        lift.InsertKeyFrame(1, new Vector3(0, y, 0));
        lift.Duration = TimeSpan.FromMilliseconds(180);
        visual.StartAnimation("Scale", scaleAnimation);
        visual.StartAnimation("Translation", lift);
    }
}
