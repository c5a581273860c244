/*
 * Drives ClientUpdateCoordinator through a manual clock and a counting fake backend, and reads the
 * counters to check when it asks for updates, which versions it downloads, how an announced
 * release brings the next check forward, and when it refuses to prepare or apply. xUnit builds a
 * new test class instance for each test, so every test starts with its own clock and a backend
 * whose counters are at zero.
 */
using FenmeNex.Client.Core.Updates;

namespace FenmeNex.Client.Core.Tests;

public sealed class ClientUpdateCoordinatorTests
{
    /// <summary>
    /// The clock only moves when a test calls Advance, so the coordinator's interval decisions
    /// depend on the test's own steps and not on wall time.
    /// </summary>
    private readonly ManualClock _clock = new();
    private readonly FakeBackend _backend = new();

    /// <summary>
    /// The running version is older than the fake's default offer of 1.1.0, so the first
    /// PrepareAsync finds that update and downloads it.
    /// </summary>
    private ClientUpdateCoordinator Coordinator() => new(_backend, _clock, "1.0.0");

    [Fact]
    public async Task PrepareAsync_ChecksHourlyAndDownloadsEachVersionOnce()
    {
        var updates = Coordinator();

        Assert.Equal("1.1.0", (await updates.PrepareAsync(default))?.Version);
        // After 59 minutes the hourly interval has not elapsed, so the second call still returns
        // the prepared 1.1.0 without a second backend check.
        _clock.Advance(TimeSpan.FromMinutes(59));
        Assert.Equal("1.1.0", (await updates.PrepareAsync(default))?.Version);
        Assert.Equal(1, _backend.Checks);

        // At exactly 60 minutes a second check runs, but the version it returns is already
        // downloaded, so Downloads still holds it only once.
        _clock.Advance(TimeSpan.FromMinutes(1));
        await updates.PrepareAsync(default);
        Assert.Equal(2, _backend.Checks);
        Assert.Equal(["1.1.0"], _backend.Downloads);

        // A different offered version after another full interval is downloaded and appended after
        // the first.
        _backend.Available = new ClientUpdate("1.2.0");
        _clock.Advance(ClientUpdateCoordinator.CheckInterval);
        Assert.Equal("1.2.0", (await updates.PrepareAsync(default))?.Version);
        Assert.Equal(["1.1.0", "1.2.0"], _backend.Downloads);
    }

    [Fact]
    public async Task PrepareAsync_ChecksThirtySecondsAfterANewerReleaseIsAnnounced()
    {
        var updates = Coordinator();
        await updates.PrepareAsync(default);

        // The announcement moves the next check to 30 seconds later: at 10 s no check runs, at 31
        // s one does, and at 62 s none does because the hourly interval is still far off.
        updates.AnnounceRelease("1.2.0");
        _clock.Advance(TimeSpan.FromSeconds(10));
        await updates.PrepareAsync(default);
        Assert.Equal(1, _backend.Checks);

        _clock.Advance(TimeSpan.FromSeconds(21));
        await updates.PrepareAsync(default);
        Assert.Equal(2, _backend.Checks);

        _clock.Advance(TimeSpan.FromSeconds(31));
        await updates.PrepareAsync(default);
        Assert.Equal(2, _backend.Checks);
    }

    [Theory]
    [InlineData(null, "1.0.0")]  // not newer than the running build
    [InlineData(null, "1.2")]    // not a three-part release version
    [InlineData("1.2.0", "1.2.0")] // already announced and checked
    public async Task AnnounceRelease_IgnoresReleasesThatAreNotNew(string? earlier, string announced)
    {
        var updates = Coordinator();
        await updates.PrepareAsync(default);
        // In the duplicate case the release is announced and checked once here, so announcing it
        // again must not cause a further check.
        if (earlier is not null)
        {
            updates.AnnounceRelease(earlier);
            _clock.Advance(TimeSpan.FromSeconds(31));
            await updates.PrepareAsync(default);
        }
        // The baseline is taken after any earlier check, so the assertion measures only the effect
        // of the second announcement.
        var checks = _backend.Checks;

        updates.AnnounceRelease(announced);
        _clock.Advance(TimeSpan.FromSeconds(31));
        await updates.PrepareAsync(default);

        Assert.Equal(checks, _backend.Checks);
    }

    [Fact]
    public async Task PrepareAsync_DoesNothingWhenTheBuildIsNotInstalled()
    {
        // With IsInstalled false the coordinator returns null and never calls CheckAsync.
        _backend.IsInstalled = false;

        Assert.Null(await Coordinator().PrepareAsync(default));
        Assert.Equal(0, _backend.Checks);
    }

    [Fact]
    public async Task PrepareAsync_ReturnsNullWhileAnotherPreparationRuns()
    {
        var updates = Coordinator();
        // The gate keeps the first CheckAsync pending, so the first preparation is still running
        // when the second one starts.
        _backend.Gate = new TaskCompletionSource();

        var first = updates.PrepareAsync(default);
        // The second call must return null on its own; the five-second WaitAsync fails the test
        // instead of hanging if it waited for the first.
        Assert.Null(await updates.PrepareAsync(default).WaitAsync(TimeSpan.FromSeconds(5)));
        _backend.Gate.SetResult();

        Assert.Equal("1.1.0", (await first)?.Version);
        Assert.Equal(1, _backend.Checks);
    }

    [Fact]
    public async Task ApplyAndRestart_RequiresADownloadedUpdate()
    {
        var updates = Coordinator();

        // Before any preparation nothing is downloaded, so ApplyAndRestart throws and the
        // backend's apply is not reached.
        Assert.Throws<InvalidOperationException>(updates.ApplyAndRestart);
        Assert.Equal(0, _backend.Applies);

        await updates.PrepareAsync(default);
        updates.ApplyAndRestart();
        Assert.Equal(1, _backend.Applies);
    }

    private sealed class ManualClock : TimeProvider
    {
        /// <summary>
        /// A fixed starting instant keeps every reading reproducible; the tests rely only on the
        /// differences added by Advance.
        /// </summary>
        private DateTimeOffset _now = new(2026, 5, 1, 12, 0, 0, TimeSpan.Zero);

        public override DateTimeOffset GetUtcNow() => _now;

        public void Advance(TimeSpan by) => _now += by;
    }

    private sealed class FakeBackend : IClientUpdateBackend
    {
        public bool IsInstalled { get; set; } = true;
        public ClientUpdate? Available { get; set; } = new("1.1.0");
        /// <summary>
        /// When set, CheckAsync counts the call and then waits on it, which lets a test hold a
        /// check in flight.
        /// </summary>
        public TaskCompletionSource? Gate { get; set; }
        public int Checks { get; private set; }
        public int Applies { get; private set; }
        public List<string> Downloads { get; } = [];

        public async Task<ClientUpdate?> CheckAsync(CancellationToken cancellationToken)
        {
            // The count goes up before the gate is awaited, so a blocked check already shows in
            // Checks.
            Checks++;
            if (Gate is not null)
            {
                await Gate.Task;
            }
            return Available;
        }

        public Task DownloadAsync(ClientUpdate update, CancellationToken cancellationToken)
        {
            Downloads.Add(update.Version);
            return Task.CompletedTask;
        }

        public void ApplyAndRestart() => Applies++;
    }
}
