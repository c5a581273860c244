/*
 * Tracks whether the user has paddock access and, while access is granted, keeps a server event
 * stream open that updates State and raises events. Refreshes pass one at a time through a
 * semaphore and are throttled unless forced. A generation counter, incremented on Dispose, makes
 * late results from refreshes, unlocks and balance notifications be dropped. Only one watch loop
 * runs at a time under _watchLock. A refresh starts or stops the loop, and the loop forces a
 * refresh after AccessChanged events and reconnects.
 */
using FenmeNex.Contracts.Paddock;
using Grpc.Core;

namespace FenmeNex.Client.Services;

public sealed class PaddockAccessCoordinator : IDisposable
{
    private readonly PaddockService.PaddockServiceClient _client;
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    private readonly object _watchLock = new();
    private CancellationTokenSource? _watchCancellation;
    private DateTimeOffset _nextRefreshAt;
    /// <summary>
    /// Captured before awaiting and compared afterwards, so work started before Dispose cannot
    /// overwrite the reset state.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Set by callers after placing a prediction and cleared when the stream reports lock,
    /// settlement or session end.
    /// </summary>
    private bool _hasPendingPrediction;

    public PaddockAccessCoordinator(PaddockService.PaddockServiceClient client)
    {
        _client = client;
        State = new PaddockState();
    }

    public PaddockState State { get; private set; }
    public PaddockService.PaddockServiceClient Client => _client;
    public event EventHandler<PaddockState>? StateChanged;
    public event EventHandler? SessionEnded;
    public event EventHandler<PaddockEvent>? EventReceived;
    public event EventHandler? Reconnected;
    public event EventHandler? ExperienceBalanceChanged;
    public event Action<IReadOnlyCollection<string>>? IdentitiesChanged;

    public void NotifyIdentitiesChanged(IReadOnlyCollection<string> ids) => IdentitiesChanged?.Invoke(ids);

    public void NotifyExperienceBalanceChanged() => ExperienceBalanceChanged?.Invoke(this, EventArgs.Empty);

    public void TrackPendingPrediction() => Volatile.Write(ref _hasPendingPrediction, true);

    public event Action<int, bool>? AccountExperienceChanged;
    public void SetAccountExperience(int totalXp, bool vip) => AccountExperienceChanged?.Invoke(totalXp, vip);

    /// <summary>
    /// Unforced refreshes within two seconds of the last server call return the cached State
    /// without a request.
    /// </summary>
    public Task<PaddockState> RefreshAsync() => RefreshCoreAsync(false, CancellationToken.None);

    public Task<PaddockState> RefreshAccessAsync() => RefreshCoreAsync(true, CancellationToken.None);

    private async Task<PaddockState> RefreshCoreAsync(bool force, CancellationToken token)
    {
        var generation = Volatile.Read(ref _generation);
        // The generation is read before waiting on the gate, so a Dispose during the wait still
        // invalidates this call.
        await _refreshGate.WaitAsync(token);
        try
        {
            if (!force && DateTimeOffset.UtcNow < _nextRefreshAt)
            {
                return State;
            }

            _nextRefreshAt = DateTimeOffset.UtcNow.AddSeconds(2);
            var state = await _client.GetStateAsync(
                new GetPaddockStateRequest(),
                deadline: DateTime.UtcNow.AddSeconds(5),
                cancellationToken: token);
            // A result from before Dispose is discarded, and the reset State is returned.
            if (generation != Volatile.Read(ref _generation))
            {
                return State;
            }

            SetState(state);
            if (state.AccessGranted)
            {
                StartWatching();
            }
            else
            {
                StopWatching();
            }
        }
        catch (RpcException exception) when (!token.IsCancellationRequested)
        {
            if (generation != Volatile.Read(ref _generation))
            {
                return State;
            }

            // Only authentication and permission errors clear access. Other RPC errors leave the
            // previous State in place.
            if (exception.StatusCode is StatusCode.Unauthenticated or StatusCode.PermissionDenied)
            {
                SetState(new PaddockState());
                StopWatching();
            }
        }
        finally
        {
            _refreshGate.Release();
        }

        return State;
    }

    /// <summary>
    /// On success within the current generation, State comes from the response and a watch loop
    /// starts. RPC failures become an unsuccessful response carrying a user-facing message rather
    /// than an exception.
    /// </summary>
    public async Task<PaddockActionResponse> UnlockAsync(string code)
    {
        var generation = Volatile.Read(ref _generation);
        try
        {
            var response = await _client.UnlockAsync(new UnlockPaddockRequest { Code = code },
                deadline: DateTime.UtcNow.AddSeconds(10));
            if (response.Success && generation == Volatile.Read(ref _generation))
            {
                SetState(response.State);
                StartWatching();
            }
            return response;
        }
        catch (RpcException)
        {
            return new PaddockActionResponse
            {
                Success = false,
                Message = "Connexion indisponible. Réessaie dans un instant."
            };
        }
    }

    private void StartWatching()
    {
        lock (_watchLock)
        {
            // This keeps at most one loop running. The loop calls RefreshCoreAsync, which reaches
            // this method again and returns here because _watchCancellation is already set.
            if (_watchCancellation is not null || !State.AccessGranted)
            {
                return;
            }

            var owner = new CancellationTokenSource();
            _watchCancellation = owner;
            _ = WatchAsync(owner);
        }
    }

    private async Task WatchAsync(CancellationTokenSource owner)
    {
        var token = owner.Token;
        var failures = 0;
        try
        {
            while (!token.IsCancellationRequested && State.AccessGranted)
            {
                // True only on the first pass after a failure, so Reconnected is raised once, on
                // the first event of a new stream.
                var reconnected = failures > 0;
                try
                {
                    using var events = _client.WatchEvents(new WatchPaddockRequest(), cancellationToken: token);
                    await foreach (var item in events.ResponseStream.ReadAllAsync(token))
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        if (reconnected)
                        {
                            reconnected = false;
                            Reconnected?.Invoke(this, EventArgs.Empty);
                        }
                        failures = 0;
                        if (Volatile.Read(ref _hasPendingPrediction) &&
                            (item.Type == PaddockEventType.SessionEnded ||
                             item.Prediction?.Status is PredictionStatus.Locked or PredictionStatus.Settled))
                        {
                            Volatile.Write(ref _hasPendingPrediction, false);
                            // The notification is delayed by a random 100 to 2000 ms and skipped
                            // if Dispose has run in the meantime.
                            _ = RefreshPredictionBalanceAsync(Volatile.Read(ref _generation));
                        }
                        if (item.Sanction is { Action: ChatModerationAction.Ban })
                        {
                            // A ban replaces State but keeps the user ID and administrator flag.
                            // The loop then ends without refreshing.
                            SetState(new PaddockState
                            {
                                Banned = true,
                                BanReason = item.Sanction.Reason,
                                BanExpiresAtUnix = item.Sanction.ExpiresAtUnix,
                                BanDurationMinutes = item.Sanction.DurationMinutes,
                                CurrentUserId = State.CurrentUserId,
                                IsAdministrator = State.IsAdministrator
                            });
                            EventReceived?.Invoke(this, item);
                            return;
                        }
                        EventReceived?.Invoke(this, item);
                        if (item.Type == PaddockEventType.SessionEnded)
                        {
                            SetState(new PaddockState());
                            SessionEnded?.Invoke(this, EventArgs.Empty);
                            return;
                        }
                        if (item.Type == PaddockEventType.AccessChanged)
                        {
                            // A forced refresh can deny access. In that case StopWatching cancels
                            // this loop's own token.
                            await RefreshCoreAsync(true, token);
                        }
                    }
                }
                catch (RpcException exception) when (!token.IsCancellationRequested)
                {
                    if (exception.StatusCode is StatusCode.Unauthenticated or StatusCode.PermissionDenied)
                    {
                        SetState(new PaddockState());
                        break;
                    }
                }

                failures = Math.Min(failures + 1, 5);
                // The delay is 2, 4, 8, 16, then 30 seconds (2^5 is capped at 30), plus up to one
                // second of jitter. The following forced refresh decides whether the while
                // condition still holds.
                await Task.Delay(TimeSpan.FromSeconds(Math.Min(30, Math.Pow(2, failures)) + Random.Shared.NextDouble()), token);
                await RefreshCoreAsync(true, token);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (RpcException) when (token.IsCancellationRequested)
        {
        }
        finally
        {
            lock (_watchLock)
            {
                // A newer loop may already own the field, so it is cleared only if it still points
                // to this loop's source. The source is always disposed here rather than in
                // StopWatching.
                if (ReferenceEquals(_watchCancellation, owner))
                {
                    _watchCancellation = null;
                }
                owner.Dispose();
            }
        }
    }

    private void SetState(PaddockState state)
    {
        // Events are raised only when State.Equals reports a change, so repeated identical
        // refreshes stay silent.
        if (State.Equals(state))
        {
            return;
        }

        State = state;
        StateChanged?.Invoke(this, state);
    }

    private async Task RefreshPredictionBalanceAsync(int generation)
    {
        try
        {
            await Task.Delay(Random.Shared.Next(100, 2000));
            if (generation == Volatile.Read(ref _generation))
            {
                NotifyExperienceBalanceChanged();
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void StopWatching()
    {
        lock (_watchLock)
        {
            _watchCancellation?.Cancel();
            _watchCancellation = null;
        }
    }

    public void Dispose()
    {
        // Incremented first, so in-flight refreshes, unlocks and balance notifications see a stale
        // generation.
        Interlocked.Increment(ref _generation);
        _hasPendingPrediction = false;
        StopWatching();
        _nextRefreshAt = DateTimeOffset.MinValue;
        SetState(new PaddockState());
    }
}
