/*
 * Builds and shows the app's content dialogs. Both public methods go through Create, which stacks
 * the message text above any extra content and applies the dark theme, the shared panel brush and
 * the dialog style from the application resources. ShowMessageAsync offers only a close button.
 * ShowConfirmationAsync adds a primary button and reports whether it was chosen.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenmeNex.Client.Controls;

/// <summary>
/// The application's message and confirmation dialogs.
/// </summary>
public static class MelralixDialog
{
    public static async Task ShowMessageAsync(XamlRoot root, string title, string message)
    {
        var dialog = Create(root, title, message, null);
        dialog.CloseButtonText = "OK";
        dialog.DefaultButton = ContentDialogButton.Close;
        await dialog.ShowAsync();
    }

    /// <summary>
    /// True when the primary button was chosen. A <paramref name="validate"/> that returns false keeps
    /// the dialog open (the content then shows why).
    /// </summary>
    public static async Task<bool> ShowConfirmationAsync(XamlRoot root, string title, string message, string primaryText,
        UIElement? content = null, Func<bool>? validate = null, string closeText = "Annuler")
    {
        var dialog = Create(root, title, message, content);
        dialog.PrimaryButtonText = primaryText;
        dialog.CloseButtonText = closeText;
        dialog.DefaultButton = ContentDialogButton.Primary;
        if (validate is not null)
        {
            // Setting Cancel when validate returns false keeps the dialog open after a primary
            // click. validate runs again on every click, so it may be called several times.
            dialog.PrimaryButtonClick += (_, args) => args.Cancel = !validate();
        }
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private static ContentDialog Create(XamlRoot root, string title, string message, UIElement? content)
    {
        var body = new StackPanel { Spacing = 16 };
        body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
        if (content is not null)
        {
            body.Children.Add(content);
        }
        // Both resource lookups throw if their key is missing from the application resources.
        return new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            Content = body,
            RequestedTheme = ElementTheme.Dark,
            Background = (Brush)Application.Current.Resources["MelralixPanelBrush"],
            Style = (Style)Application.Current.Resources["DefaultContentDialogStyle"],
        };
    }
}
