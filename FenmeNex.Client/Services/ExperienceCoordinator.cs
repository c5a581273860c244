/*
 * Keeps the latest experience progress from the server and announces newly pending easter eggs.
 * Start creates a cancellation source and issues a progress read; while started, the dispatcher
 * timer sends a checkpoint every 60 seconds whenever modules are present. A single _busy flag lets
 * only one progress or interaction call run at a time. Each call captures the current cancellation
 * source, so a response arriving after Stop, or after a Stop and a new Start, is dropped. Stop
 * cancels in-flight calls and resets progress, the throttle and the presented eggs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenmeNex.Contracts.Experience;
using Grpc.Core;
using Microsoft.UI.Dispatching;
using ExperienceClient = FenmeNex.Contracts.Experience.ExperienceService.ExperienceServiceClient;

namespace FenmeNex.Client.Services;

public sealed class ExperienceCoordinator
{
    private readonly ExperienceClient _client;
    private readonly DispatcherQueueTimer _timer;
    private readonly Func<bool> _hasModules;
    private readonly Func<bool> _isPlaying;
    private CancellationTokenSource? _lifetime;
    /// <summary>
    /// _busy is shared by refreshes and interaction reports; _refreshRequested records one
    /// coalesced progress read to run when _busy clears.
    /// </summary>
    private bool _busy, _refreshRequested;
    // Throttles interaction reports.
    private DateTimeOffset _nextInteraction = DateTimeOffset.MinValue;

    public ExperienceProgress? Current { get; private set; }
    public event Action<ExperienceProgress>? Changed;

    // Prevents presenting the same egg more than once per session.
    private readonly HashSet<string> _presentedEggs = new();
    public event Action<string>? EasterEggUnlocked;

    public ExperienceCoordinator(ExperienceClient client, DispatcherQueue queue, Func<bool> hasModules, Func<bool> isPlaying)
    {
        _client = client;
        _hasModules = hasModules;
        _isPlaying = isPlaying;
        _timer = queue.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(60);
        _timer.Tick += async (_, _) =>
        {
            // Ticks do nothing while no modules are present.
            if (_hasModules()) await RefreshAsync(true);
        };
    }

    public void Start()
    {
        // Repeated Start calls are ignored until Stop clears the source.
        if (_lifetime is not null) return;
        _lifetime = new();
        _timer.Start();
        _ = RefreshAsync();
    }

    public void Stop()
    {
        _timer.Stop();
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        // Clearing the presented eggs lets the next Start announce still-pending eggs again.
        Current = null;
        _nextInteraction = DateTimeOffset.MinValue;
        _presentedEggs.Clear();
    }

    /// <summary>
    /// Both calls carry explicit deadlines so that a stalled transport cannot
    /// hold a refresh indefinitely.
    /// </summary>
    public async Task RefreshAsync(bool checkpoint = false)
    {
        var lifetime = _lifetime;
        if (lifetime is null) return;
        if (_busy)
        {
            // A plain read requested while busy is queued once, but a timer checkpoint is dropped
            // and waits for the next tick.
            if (!checkpoint) _refreshRequested = true;
            return;
        }
        _busy = true;
        try
        {
            var call = checkpoint
                ? _client.CheckpointAsync(new ProgressRequest { PlaybackActive = _isPlaying() },
                    deadline: DateTime.UtcNow.AddSeconds(10), cancellationToken: lifetime.Token).ResponseAsync
                : _client.GetProgressAsync(new ProgressRequest(),
                    deadline: DateTime.UtcNow.AddSeconds(10), cancellationToken: lifetime.Token).ResponseAsync;
            var response = await call;
            // A changed lifetime means Stop ran during the await, so the response is discarded.
            if (_lifetime != lifetime) return;
            Current = response;
            Changed?.Invoke(response);
            Announce(response);
        }
        // An unavailable service is not an application failure.
        catch (RpcException) { }
        catch (OperationCanceledException) { }
        finally
        {
            FinishRequest();
        }
    }

    public async void ReportInteraction()
    {
        var lifetime = _lifetime;
        // Interactions are never queued. They are skipped while busy, without modules, or inside
        // the 10-minute throttle window.
        if (lifetime is null || _busy || !_hasModules() || DateTimeOffset.UtcNow < _nextInteraction) return;
        // The window is set before the call, so even a failed report blocks another one for 10
        // minutes.
        _nextInteraction = DateTimeOffset.UtcNow.AddMinutes(10);
        _busy = true;
        try
        {
            var request = new InteractionRequest { Kind = InteractionKind.VelocityPassLocked };
            var response = await _client.RecordInteractionAsync(request,
                deadline: DateTime.UtcNow.AddSeconds(10), cancellationToken: lifetime.Token);
            if (_lifetime != lifetime) return;
            Current = response; Changed?.Invoke(response); Announce(response);
        }
        catch (RpcException) { }
        catch (OperationCanceledException) { }
        finally
        {
            FinishRequest();
        }
    }

    private void FinishRequest()
    {
        _busy = false;
        // Run a refresh that was requested while another call was in flight.
        if (!_refreshRequested) return;
        _refreshRequested = false;
        _ = RefreshAsync();
    }

    private void Announce(ExperienceProgress progress)
    {
        // With no subscriber nothing is marked presented, so pending eggs are announced once a
        // handler attaches.
        if (EasterEggUnlocked is null) return;
        foreach (var key in progress.PendingEasterEggs)
        {
            // HashSet.Add returns false for a key already presented this session.
            if (!_presentedEggs.Add(key)) continue;
            EasterEggUnlocked?.Invoke(key);
        }
    }

    /// <summary>
    /// Confirms to the server that an egg has been presented.
    /// </summary>
    public async Task AcknowledgeEggAsync(string key)
    {
        var lifetime = _lifetime;
        if (lifetime is null) return;
        // The acknowledgement neither checks nor sets _busy, so it can overlap a refresh.
        try
        {
            var request = new EasterEggAcknowledgement { Keys = { key } };
            await _client.AcknowledgeEasterEggsAsync(request,
                deadline: DateTime.UtcNow.AddSeconds(10), cancellationToken: lifetime.Token);
        }
        catch (RpcException)
        {
            // Leave the egg unconfirmed so the next progress read/checkpoint
            // can present it again.
            _presentedEggs.Remove(key);
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Make an egg eligible for presentation on the next read.
    /// </summary>
    public void RetryEggLater(string key) => _presentedEggs.Remove(key);
}
