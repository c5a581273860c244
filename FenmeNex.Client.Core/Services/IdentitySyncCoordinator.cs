/*
 * Follows a server stream of identity changes in the background and, for each batch, tells the
 * paddock coordinator to refresh access before broadcasting the affected user IDs. A batch
 * re-checks access when it is a reset or names the current user. The stream reconnects after
 * errors or end-of-stream with capped exponential backoff. Start is idempotent, and calling Stop
 * lets a later Start open a new loop.
 */
using FenmeNex.Contracts.Profile;
using Grpc.Core;

namespace FenmeNex.Client.Services;

/// Keeps cosmetic identity displays fresh while a user is already using the application.
public sealed class IdentitySyncCoordinator : IDisposable
{
    private readonly ProfileService.ProfileServiceClient _profile;
    private readonly PaddockAccessCoordinator _paddock;
    private CancellationTokenSource? _lifetime;

    public IdentitySyncCoordinator(ProfileService.ProfileServiceClient profile,
        PaddockAccessCoordinator paddock)
    {
        _profile = profile;
        _paddock = paddock;
    }

    public void Start()
    {
        if (_lifetime is not null)
        {
            return;
        }

        _lifetime = new CancellationTokenSource();
        // The task is not awaited, and cancellation through _lifetime is its only stop signal.
        _ = WatchAsync(_lifetime.Token);
    }

    public void Stop()
    {
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
    }

    private async Task WatchAsync(CancellationToken token)
    {
        var failures = 0;
        try
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using var call = _profile.WatchIdentities(new GetProfileRequest(), cancellationToken: token);
                    await foreach (var changes in call.ResponseStream.ReadAllAsync(token))
                    {
                        // Any received batch resets the backoff, so the next disconnect waits
                        // about 2 seconds again.
                        failures = 0;
                        // A reset is turned into an empty list, and listeners receive that empty
                        // list as "everything may have changed".
                        var ids = changes.Reset
                            ? Array.Empty<string>()
                            : changes.UserIds.ToArray();
                        if (ids.Length == 0 || ids.Contains(_paddock.State.CurrentUserId))
                        {
                            await _paddock.RefreshAccessAsync();
                        }

                        if (!token.IsCancellationRequested)
                        {
                            _paddock.NotifyIdentitiesChanged(ids);
                        }
                    }
                }
                catch (RpcException) when (!token.IsCancellationRequested)
                {
                }

                // The counter also grows when the stream ends normally. It is capped at 5, so
                // delays run from about 2 to 32 seconds plus up to one second of jitter.
                failures = Math.Min(failures + 1, 5);
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, failures) + Random.Shared.NextDouble()), token);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (RpcException) when (token.IsCancellationRequested)
        {
        }
    }

    public void Dispose() => Stop();
}
