namespace FenmeNex.Client.Core.Timing;

/// <summary>
/// Keeps the short-lived drawings of one session from leaking into the next one.
/// Scene identifiers and ephemeral tracker objects are transmitted once per session.
/// </summary>
public sealed class EmbeddedSessionState
{
    /// <summary>
    /// Key of the session currently transmitted in this process, when known.
    /// </summary>
    public string? CurrentKey { get; private set; }

    /// <summary>
    /// Returns true only when a previous session is known and differs from <paramref name="nextKey"/>.
    /// </summary>
    /// <param name="nextKey">Incoming session key.</param>
    public bool HasChanged(string nextKey) => CurrentKey is not null && CurrentKey != nextKey;

    /// <summary>
    /// Determines whether active drivers or whole-session track geometry must be refreshed.
    /// </summary>
    /// <param name="nextKey">Incoming session key.</param>
    /// <param name="hasDrivers">Whether drivers for <paramref name="nextKey"/> are already known.</param>
    /// <param name="hasTrack">Whether track geometry for <paramref name="nextKey"/> is already known.</param>
    public bool NeedsRefresh(string nextKey, bool hasDrivers, bool hasTrack)
        => CurrentKey != nextKey || !hasDrivers || !hasTrack;

    /// <summary>
    /// Records the session whose transmitted geometry and drivers are now up to date.
    /// </summary>
    /// <param name="key">Session identifier.</param>
    public void Commit(string key) => CurrentKey = key;

    /// <summary>
    /// Forgets the previous session after switching the live timing.
    /// </summary>
    public void Reset() => CurrentKey = null;
}
