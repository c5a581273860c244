using System.Linq;
using FenmeNex.Contracts.Session;
using Grpc.Core;

namespace FenmeNex.Client.Services;

// Multiple windows request the same track shape. Keep the latest valid layout
// briefly to avoid synchronized gRPC bursts.
public sealed class TrackLayoutCache
{
    private readonly SessionService.SessionServiceClient _client;
    /// <summary>
    /// One lock covers all keys, so concurrent openers wait for a single fetch and then hit the
    /// cache.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.OrdinalIgnoreCase);

    public TrackLayoutCache(SessionService.SessionServiceClient client)
    {
        _client = client;
    }

    public async Task<TrackLayout> GetAsync(string? circuitKey, CancellationToken cancellationToken)
    {
        // Blank keys share one entry, and keys are trimmed and case-insensitive.
        var key = string.IsNullOrWhiteSpace(circuitKey) ? "active-session" : circuitKey.Trim();
        // Cancellation here throws before the try, so a lock that was never taken is not released.
        await _lock.WaitAsync(cancellationToken);
        try
        {
            var now = DateTimeOffset.UtcNow;
            if (_entries.TryGetValue(key, out var cached) && now < cached.ExpiresAt)
            {
                return cached.Layout;
            }

            var layout = await _client.GetTrackLayoutAsync(new SessionRequest(), cancellationToken: cancellationToken);
            // An unavailable or degenerate response should refresh on the next
            // open instead of pinning an inert map inline.
            if (layout.Centerline.Count < 3) return layout;

            if (_entries.Count >= 16)
            {
                // Every entry gets the same five-minute lifetime, so the earliest expiry is also
                // the oldest insert.
                var oldest = _entries.MinBy(pair => pair.Value.ExpiresAt).Key;
                _entries.Remove(oldest);
            }

            _entries[key] = new Entry(layout, now.AddMinutes(5));
            return layout;
        }
        finally
        {
            _lock.Release();
        }
    }

    private sealed record Entry(TrackLayout Layout, DateTimeOffset ExpiresAt);
}
