/*
 * Checks for, downloads and applies client updates through a backend, with checks limited by time.
 * AnnounceRelease records a version newer than the running one and marks it pending. PrepareAsync
 * runs one check at a time, at most every 30 seconds while a release is pending and hourly
 * otherwise, then downloads any new version and remembers it. ApplyAndRestart passes the
 * remembered update to the backend, so a successful PrepareAsync download must come first.
 */
using FenmeNex.Contracts.Updates;

namespace FenmeNex.Client.Core.Updates;

public sealed class ClientUpdateCoordinator
{
    public static readonly TimeSpan CheckInterval = TimeSpan.FromHours(1);

    public static readonly TimeSpan NotificationRetryInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// A single slot; PrepareAsync waits 0 ms, so a concurrent call returns null at once instead of
    /// queuing.
    /// </summary>
    private readonly SemaphoreSlim _operation = new(1, 1);
    private IClientUpdateBackend _backend;
    private TimeProvider _clock;
    private string _currentVersion;
    private DateTimeOffset? _lastAttempt;
    private ClientUpdate _prepared;
    /// <summary>
    /// Guards _announced and _releasePending, which AnnounceRelease can write while PrepareAsync
    /// runs.
    /// </summary>
    private readonly object _noticeGate = new();
    private Version _announced;
    private bool _releasePending;

    public ClientUpdateCoordinator(IClientUpdateBackend backend, TimeProvider clock, string currentVersion = "0.0.0")
        => (_backend, _clock, _currentVersion) = (backend, clock, currentVersion);

    public void AnnounceRelease(string version)
    {
        var announced = ReleaseVersion.Parse(version);
        var current = ReleaseVersion.Parse(_currentVersion);
        // A version that ReleaseVersion.Parse returns null for, on either side, is ignored, as is
        // any version not newer than the running one.
        if (announced is null || current is null || announced <= current)
        {
            return;
        }

        lock (_noticeGate)
        {
            // Only strictly newer announcements count; for example, 1.2.0 arriving after 1.3.0 is
            // dropped.
            if (_announced is not null && announced <= _announced)
            {
                return;
            }

            _announced = announced;
            _releasePending = true;
        }
    }

    public async Task<ClientUpdate> PrepareAsync(CancellationToken cancellationToken)
    {
        // Returns null when the backend is not installed or another prepare is already running.
        if (!_backend.IsInstalled || !await _operation.WaitAsync(0, cancellationToken))
        {
            return null;
        }

        try
        {
            Version announced;
            lock (_noticeGate)
            {
                // Example: with the last attempt 10 minutes ago and nothing pending, the stored
                // result is returned without a check. A pending release allows a new check once 30
                // seconds have passed.
                if (_lastAttempt is { } recentAttempt
                    && (_clock.GetUtcNow() - recentAttempt < TimeSpan.FromSeconds(30)
                        || (!_releasePending && _clock.GetUtcNow() - recentAttempt < CheckInterval)))
                {
                    return _prepared;
                }

                // A snapshot of the announced version, compared after the check to see whether a
                // newer announcement arrived meanwhile.
                announced = _announced;
            }

            // Recorded before the check, so a check that fails also counts toward the throttle.
            _lastAttempt = _clock.GetUtcNow();
            // When no update is found, the earlier result is returned and the pending flag stays
            // set.
            if (await _backend.CheckAsync(cancellationToken) is not { } available)
            {
                return _prepared;
            }

            // The pending flag is cleared only if no newer release was announced while the check
            // ran.
            lock (_noticeGate)
            {
                // A check that failed or found no update yet leaves an announced release pending.
                _releasePending &= _announced != announced;
            }

            // The same version as the one already prepared skips a second download.
            if (available.Version == _prepared?.Version)
            {
                return _prepared;
            }

            // If the download throws, _prepared keeps its earlier value.
            await _backend.DownloadAsync(available, cancellationToken);
            _prepared = available;
            return _prepared;
        }
        finally
        {
            _operation.Release();
        }
    }

    public void ApplyAndRestart()
    {
        // Throws when PrepareAsync has not yet finished a download.
        if (_prepared is null)
        {
            throw new InvalidOperationException("No verified update has been downloaded.");
        }

        _backend.ApplyAndRestart();
    }
}
