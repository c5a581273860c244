/*
 * Tests the overlay view models and services against the shared in-process server. It covers
 * StandingsViewModel fed from the session and timing calls, its reordering events, status badges
 * and size-driven layout, TrackLayoutCache keyed per session and circuit, and
 * DriverSelectionCoordinator sharing and persisting the followed driver. The Car and Standings
 * helpers build timing updates and a model already holding a first set of positions, so later
 * updates in a test read as changes. Selection goes through AppSettingsStore, and a new
 * coordinator or store built from disk acts as the next launch; the constructor's LocalData.Reset
 * keeps those files from carrying over between tests.
 */
using FenmeNex.Client.Modules.Standings;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;
using FenmeNex.Tests;

namespace FenmeNex.Client.Tests;

/// <summary>Overlays: standings as StandingsWindow feeds them (J6), the track layout as TrackMapWindow asks for it (J7),
/// the driver selection the overlays share and keep (J7–J9, J15).</summary>
[Collection(StubCollection.Name)]
public sealed class OverlayTests
{
    private readonly StubHost _stub;

    public OverlayTests(StubHost stub)
    {
        _stub = stub;
        LocalData.Reset();
    }

    /// <summary>
    /// The default Running status and "+1.000" interval make a plain running car; tests override
    /// them only for retirement cases.
    /// </summary>
    private static TimingUpdate Car(int number, int position, DriverRaceStatus status = DriverRaceStatus.Running, string interval = "+1.000") =>
        new() { DriverNumber = number, Position = position, RaceStatus = status, Interval = interval };

    /// <summary>
    /// Applies all updates in one batch, giving the model a starting order before a test attaches
    /// its event handlers.
    /// </summary>
    private static StandingsViewModel Standings(params TimingUpdate[] updates)
    {
        var model = new StandingsViewModel();
        model.ApplyTimingUpdates(updates);
        return model;
    }

    [Fact]
    public async Task Standings_ShowTheLiveOrderFromTheServer()
    {
        var session = new SessionService.SessionServiceClient(_stub.Admin.Channel);
        var info = await session.GetSessionInfoAsync(new SessionRequest());
        var drivers = await session.GetDriversAsync(new SessionRequest());
        // A driver from the middle of the list, used to check that the followed flag lands on that
        // row and no other.
        var followed = drivers.Drivers[5];
        var model = new StandingsViewModel();
        // The followed driver is set before session info, drivers and timing arrive; the last
        // assert shows the flag still reaches the row created later.
        model.SetFollowedDriver(followed.DriverNumber);
        model.ApplySessionInfo(info);
        model.ApplyDrivers(drivers);

        using var timing = new TimingService.TimingServiceClient(_stub.Admin.Channel).StreamTiming(new SessionRequest());
        // Reads the stream until every driver has a row; if MoveNext returns false first, the loop
        // ends and the position assert fails on the count.
        while (model.Rows.Count < drivers.Drivers.Count && await timing.ResponseStream.MoveNext(CancellationToken.None))
            model.ApplyTimingUpdates([timing.ResponseStream.Current]);

        var codes = drivers.Drivers.ToDictionary(driver => driver.DriverNumber, driver => driver.Code);
        Assert.Equal(Enumerable.Range(1, drivers.Drivers.Count), model.Rows.Select(row => row.Position));
        Assert.All(model.Rows, row => Assert.Equal(codes[row.DriverNumber], row.Code));
        Assert.Equal(info.CircuitName, model.CircuitName);
        // The leader has no gap to show, so its gap text is "--".
        Assert.Equal("--", model.Rows[0].GapDisplayText);
        Assert.Equal([followed.Code], model.Rows.Where(row => row.IsFollowed).Select(row => row.Code));
    }

    [Fact]
    public async Task Standings_ClearedAtANewSession_FillAgainBeforeItsStart()
    {
        // A separate host whose clock never advances keeps the new round before its start, so the
        // session stays Waiting. It is disposed in finally because it is not the collection's
        // shared host.
        var waiting = new StubHost { Time = new StoppedClock() }; // the new round stays before its start
        await waiting.InitializeAsync();
        try
        {
            var session = new SessionService.SessionServiceClient(waiting.Admin.Channel);
            Assert.Equal(SessionStatus.Waiting, (await session.GetSessionInfoAsync(new SessionRequest())).Status);
            var drivers = await session.GetDriversAsync(new SessionRequest());
            var model = new StandingsViewModel();
            model.ApplyDrivers(drivers);
            using var timing = new TimingService.TimingServiceClient(waiting.Admin.Channel).StreamTiming(new SessionRequest());
            // The 15-second token bounds both reads, so a stream that stops sending fails the test
            // instead of hanging it.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            async Task ReadGridAsync()
            {
                while (model.Rows.Count < drivers.Drivers.Count && await timing.ResponseStream.MoveNext(timeout.Token))
                    model.ApplyTimingUpdates([timing.ResponseStream.Current]);
            }

            await ReadGridAsync();
            model.ClearRows(); // what StandingsWindow's 5 s refresh does when it sees the new session
            // The second read must refill every position from the same open stream after the
            // clear; the assert expects the full 1..n sequence again.
            await ReadGridAsync();

            Assert.Equal(Enumerable.Range(1, drivers.Drivers.Count), model.Rows.Select(row => row.Position));
        }
        finally
        {
            await waiting.DisposeAsync();
        }
    }

    /// <summary>
    /// Fixes GetUtcNow at the moment of construction; only that member is overridden.
    /// </summary>
    private sealed class StoppedClock : TimeProvider
    {
        private readonly DateTimeOffset _now = DateTimeOffset.UtcNow;

        public override DateTimeOffset GetUtcNow() => _now;
    }

    [Fact]
    public void Standings_PositionChange_ReportedAfterTheRowsMoveWithArrows()
    {
        var model = Standings(Car(1, 1), Car(2, 2), Car(3, 3)); // first positions: no change reported
        var orderBeforeMove = new List<int>();
        var changed = new List<int>();
        // RankChanging fires before the rows move, so it captures the old order 1, 2, 3;
        // RankChanged then passes rows, here all three in their new order.
        model.RankChanging += (_, _) => orderBeforeMove.AddRange(model.Rows.Select(row => row.DriverNumber));
        model.RankChanged += (_, rows) => changed.AddRange(rows.Select(row => row.DriverNumber));

        model.ApplyTimingUpdates([Car(3, 1), Car(1, 2), Car(2, 3)]);

        Assert.Equal([1, 2, 3], orderBeforeMove);
        Assert.Equal([3, 1, 2], changed);
        // Arrows come from the old position minus the new one: car 3 goes from 3 to 1 for "↑ 2",
        // and cars 1 and 2 each drop one place for "↓ 1".
        Assert.Equal([(3, "↑ 2"), (1, "↓ 1"), (2, "↓ 1")], model.Rows.Select(row => (row.DriverNumber, row.PositionDeltaText)));
    }

    [Fact]
    public void Standings_DriversOutOfTheRace_GoBelowWithABadgeAndNoArrow()
    {
        var model = Standings(Car(1, 1), Car(2, 2), Car(3, 3), Car(4, 4));

        // Car 1 retires while leading, car 2 finishes, car 3 is disqualified, and car 4 moves from
        // fourth to third.
        model.ApplyTimingUpdates([Car(1, 1, DriverRaceStatus.Dnf, ""), Car(2, 2, DriverRaceStatus.Finished, "+0.512"),
            Car(3, 4, DriverRaceStatus.Dsq), Car(4, 3)]);

        // Running and finished cars come first in position order, with DNF and DSQ below; only car
        // 4 gets an arrow. DNF's empty interval shows as "--", while DSQ shows an empty gap
        // despite its default interval.
        Assert.Equal([(2, "FIN", "+0.512", ""), (4, "", "+1.000", "↑ 1"), (1, "DNF", "--", ""), (3, "DSQ", "", "")],
            model.Rows.Select(row => (row.DriverNumber, row.StatusBadgeText, row.GapDisplayText, row.PositionDeltaText)));
    }

    [Fact]
    public void Standings_RowsFollowTheWindowSize()
    {
        var model = Standings(Car(1, 1));

        // Layout is derived from the window's width and height; 310×430 gives whole-number compact
        // sizes with the team name hidden.
        model.UpdateLayout(310, 430); // compact preset
        var compact = (model.Rows[0].RowHeight, model.Rows[0].PortraitSize, model.Rows[0].ShowTeamName, Math.Round(model.TitleFontSize, 2));
        model.UpdateLayout(400, 850); // large preset
        // This row is added after the resize, so it checks that new rows take the current layout
        // rather than defaults.
        model.ApplyTimingUpdates([Car(2, 2)]);

        Assert.Equal((21d, 20d, false, 13.12), compact);
        // The large preset's sizes are fractional, hence rounding to two decimals before
        // comparing.
        Assert.All(model.Rows, row => Assert.Equal((33.27, 29.27, true), (Math.Round(row.RowHeight, 2), Math.Round(row.PortraitSize, 2), row.ShowTeamName)));
        Assert.Equal(18.29, Math.Round(model.TitleFontSize, 2));
    }

    [Fact]
    public async Task TrackLayout_FetchedOncePerSessionAndCircuit()
    {
        var session = new SessionService.SessionServiceClient(_stub.Admin.Channel);
        var info = await session.GetSessionInfoAsync(new SessionRequest());
        var cache = new TrackLayoutCache(session);

        // The key joins session id and circuit name; the cache fetches through the session client
        // it wraps.
        var layout = await cache.GetAsync(info.SessionId + ":" + info.CircuitName, CancellationToken.None);

        // A usable layout has at least three centerline points.
        Assert.True(layout.Centerline.Count >= 3);
        Assert.Same(layout, await cache.GetAsync(info.SessionId + ":" + info.CircuitName, CancellationToken.None));
        // The same circuit under another session prefix returns a different object, so the cache
        // keys on the whole string, not on the circuit alone.
        Assert.NotSame(layout, await cache.GetAsync("suivante:" + info.CircuitName, CancellationToken.None));
    }

    [Fact]
    public void Selection_ReachesTheOtherOverlaysAndIsRestoredAtTheNextLaunch()
    {
        var selection = new DriverSelectionCoordinator(new AppSettingsStore());
        // A distinct source object lets listeners tell which overlay made the selection.
        var source = new object();
        DriverSelectionChangedEventArgs? seen = null;
        selection.SelectionChanged += (_, args) => seen = args;

        selection.Select(44, source);

        Assert.Equal((44, source), (seen?.DriverNumber, seen?.Source));
        // A fresh coordinator reads the choice from disk, as at the next launch.
        Assert.Equal(44, new DriverSelectionCoordinator(new AppSettingsStore()).SelectedDriverNumber);
        Assert.Equal(44, new AppSettingsStore().Load().FollowedDriverNumber); // what the standings window starts with
    }

    [Fact]
    public void Selection_SameDriverIsNoChange_NoDriverClearsIt()
    {
        var selection = new DriverSelectionCoordinator(new AppSettingsStore());
        var seen = new List<int?>();
        selection.SelectionChanged += (_, args) => seen.Add(args.DriverNumber);

        selection.Select(16);
        selection.Select(16);
        // Selecting 16 twice raises one event, and 0 clears the selection, which is reported and
        // saved as null.
        selection.Select(0);

        Assert.Equal([16, null], seen);
        Assert.Null(new AppSettingsStore().Load().FollowedDriverNumber);
    }

    [Fact]
    public void Selection_RetiredDriverIsReplacedByARunningOne()
    {
        var selection = new DriverSelectionCoordinator(new AppSettingsStore());
        selection.Select(16);

        selection.ReplaceRetiredDriver(1, [4]); // not the followed driver
        Assert.Equal(16, selection.SelectedDriverNumber);
        // Among the candidates, 16 is the retired driver and 0 means no driver, so the duplicated
        // 4 is chosen.
        selection.ReplaceRetiredDriver(16, [16, 0, 4, 4]);
        Assert.Equal(4, selection.SelectedDriverNumber);
        // With the retired driver as its only candidate, the selection clears to null.
        selection.ReplaceRetiredDriver(4, [4]); // nobody left running
        Assert.Null(selection.SelectedDriverNumber);
    }
}
