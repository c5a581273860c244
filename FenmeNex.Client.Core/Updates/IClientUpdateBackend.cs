namespace FenmeNex.Client.Core.Updates;

/// Seam between the application shell and the installed-build mechanism.
public interface IClientUpdateBackend
{
    bool IsInstalled { get; }

    /// <summary>
    /// A null result means there is no update to download.
    /// </summary>
    Task<ClientUpdate?> CheckAsync(CancellationToken cancellationToken);
    Task DownloadAsync(ClientUpdate update, CancellationToken cancellationToken);
    void ApplyAndRestart();
}
