/*
 * Wraps an access item for the team list. It derives which roles can be removed, a role and VIP
 * label, and an avatar, preferring a decoded custom JPEG over a preset image.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenmeNex.Contracts.Administration;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace FenmeNex.Client.Views.ControlCenter.Administration;

public sealed class TeamMemberViewModel
{
    public UserAccessItem Source { get; set; } = new();
    public string Username => Source.Username;
    public ImageSource? AvatarImage { get; set; }
    public bool CanRemoveModerator => Source.Role == ApplicationRole.Moderator;
    public bool CanRemoveVip => Source.ManualVip && Source.Role != ApplicationRole.Admin;
    /// <summary>
    /// Empty parts are filtered out. For example, a moderator with manual VIP shows "Modérateur ·
    /// VIP manuel", and a plain member shows just "Membre".
    /// </summary>
    public string AccessLabel => string.Join(" · ", new[] {
        Source.Role == ApplicationRole.Admin ? "Administrateur" : CanRemoveModerator ? "Modérateur" : "Membre",
        Source.ManualVip ? "VIP manuel" : Source.IsVip ? "VIP Patreon" : ""}.Where(s => s.Length > 0));

    public static async Task<TeamMemberViewModel> CreateAsync(UserAccessItem source)
    {
        // Preset numbers are clamped to the four bundled images, so 0 becomes 1 and 7 becomes 4.
        var item = new TeamMemberViewModel { Source = source, AvatarImage = new BitmapImage(new Uri($"ms-appx:///Assets/Avatars/avatar-{Math.Clamp(source.AvatarPreset, 1, 4)}.png")) };
        if (source.CustomAvatarJpeg.Length == 0) return item;
        var bytes = source.CustomAvatarJpeg.ToByteArray();
        try
        {
            using var stream = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(stream))
            {
                writer.WriteBytes(bytes);
                await writer.StoreAsync();
                // Detaching keeps the stream open when the writer is disposed, so the stream can
                // be rewound and decoded.
                writer.DetachStream();
            }
            stream.Seek(0);
            // Decodes the image at 80 pixels wide rather than at full size.
            var image = new BitmapImage { DecodePixelWidth = 80 };
            await image.SetSourceAsync(stream);
            item.AvatarImage = image;
        }
        catch (Exception)
        {
            // The preset avatar stays when the custom image cannot be decoded.
        }
        finally
        {
            // The copied bytes are zeroed whether decoding succeeded or not.
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(bytes);
        }
        return item;
    }
}
