/*
 * Wraps a Velopack UpdateManager as the client's update backend, in three ordered steps.
 * CheckAsync records the release it finds, DownloadAsync downloads only that same version, and
 * ApplyAndRestart applies the last downloaded release. With no feed URL there is no manager:
 * checks then return null and the other two steps throw.
 */
using FenmeNex.Client.Core.Updates;
using Velopack;

namespace FenmeNex.Client.Services;

/// <summary>
/// Updates of a Velopack installation from the release feed set at build time (MelralixUpdateUrl).
/// A development build, or one without a feed, is not installed and never updates.
/// </summary>
internal sealed class VelopackUpdateBackend : IClientUpdateBackend
{
    private readonly UpdateManager? _manager;
    private UpdateInfo? _available;
    private VelopackAsset? _downloaded;

    public VelopackUpdateBackend()
    {
        var feed = ClientConnectionSettings.UpdateUrl;
        if (!string.IsNullOrWhiteSpace(feed))
        {
            _manager = new UpdateManager(feed);
        }
    }

    public bool IsInstalled => _manager?.IsInstalled == true;

    public async Task<ClientUpdate?> CheckAsync(CancellationToken cancellationToken)
    {
        if (_manager is null)
        {
            return null;
        }
        // WaitAsync lets cancellation abandon the wait, while the check itself takes no token. The
        // result overwrites _available, so a null result makes a later DownloadAsync throw.
        var available = await _manager.CheckForUpdatesAsync().WaitAsync(cancellationToken);
        _available = available;
        return available is null ? null : new ClientUpdate(available.TargetFullRelease.Version.ToString());
    }

    public async Task DownloadAsync(ClientUpdate update, CancellationToken cancellationToken)
    {
        var available = _available;
        // Versions are compared as strings: a check that found 1.4.0 only allows downloading a
        // ClientUpdate whose Version is "1.4.0".
        if (_manager is null || available is null || available.TargetFullRelease.Version.ToString() != update.Version)
        {
            throw new InvalidOperationException("The update to download was not found by the last check.");
        }
        await _manager.DownloadUpdatesAsync(available, null, cancellationToken);
        _downloaded = available.TargetFullRelease;
    }

    public void ApplyAndRestart()
    {
        if (_manager is null || _downloaded is null)
        {
            throw new InvalidOperationException("No update has been downloaded.");
        }
        _manager.ApplyUpdatesAndRestart(_downloaded);
    }
}
