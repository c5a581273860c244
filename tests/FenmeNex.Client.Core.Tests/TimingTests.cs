/*
 * Covers the timing helpers: interval text, race-control colours, the time-shifted interpolation
 * of car positions in BufferedPosition, and EmbeddedSessionState's tracking of the current
 * session.
 */
using FenmeNex.Client.Core.Timing;
using FenmeNex.Contracts.Timing;

namespace FenmeNex.Client.Core.Tests;

public sealed class TimingTests
{
    [Fact]
    public void Interval_IsBlankForDriversOutOfTheRace()
    {
        foreach (var status in new[] { DriverRaceStatus.Retired, DriverRaceStatus.Stopped, DriverRaceStatus.Dsq, DriverRaceStatus.NotClassified })
        {
            // A driver out of the race shows an empty interval even when a gap string is present.
            Assert.Equal("", TimingGapPresentation.Interval(3, "+1.204", status));
        }
    }

    [Theory]
    [InlineData(3, "+1.204", "+1.204")]
    [InlineData(1, "+1.204", "--")] // the leader has no interval
    [InlineData(3, " ", "--")]      // interval not received yet
    public void Interval_ShowsTheGapOrAPlaceholder(int position, string interval, string expected)
        => Assert.Equal(expected, TimingGapPresentation.Interval(position, interval, DriverRaceStatus.Running));

    [Fact]
    public void BufferedPosition_InterpolatesOnTheSourceClockTwoSecondsLate()
    {
        var car = new BufferedPosition();
        // Samples are placed by source time, 1 s apart, at 10.0 and 11.0, and reads look 2 s back:
        // 11.9 reads 9.9, before the first sample; 12.5 reads 10.5, halfway, giving x 5; 20 reads
        // past the last sample.
        car.Add(0, 0, 1000, 10.0);
        car.Add(10, 0, 2000, 10.3); // arrived early: placed at 11.0 by its source time

        Assert.Equal((0f, 0f), car.Read(11.9));
        Assert.Equal((5f, 0f), car.Read(12.5));
        Assert.Equal((10f, 0f), car.Read(20));
    }

    [Fact]
    public void BufferedPosition_IgnoresInvalidRepeatedAndOutOfOrderSamples()
    {
        var car = new BufferedPosition();
        // The repeated position, the NaN one and the one with an older source time are dropped,
        // leaving x 0 at 10 and x 10 at 12, so reading 13 looks at 11 and gives 5.
        car.Add(0, 0, 1000, 10);
        car.Add(0, 0, 2000, 11);
        car.Add(float.NaN, 0, 2500, 11.5);
        car.Add(5, 0, 500, 11.6);
        car.Add(10, 0, 3000, 12);

        Assert.Equal((5f, 0f), car.Read(13));
    }

    [Fact]
    public void BufferedPosition_KeepsANewPositionWithTheSameTimestampAndResynchronises()
    {
        var car = new BufferedPosition();
        car.Add(0, 0, 1000, 10);
        // The same source time with a new position is kept and re-anchored at its arrival of 10.5,
        // so 2000 ms lands at 11.5; reading 12.25 looks at 10.25, halfway from 0 to 10, and 13
        // looks at 11, halfway from 10 to 20.
        car.Add(10, 0, 1000, 10.5);
        car.Add(20, 0, 2000, 11.5);

        Assert.Equal((5f, 0f), car.Read(12.25));
        Assert.Equal((15f, 0f), car.Read(13));
    }

    [Theory]
    [InlineData(2000, 19.0)]   // arrivals paused for more than five seconds
    [InlineData(100000, 11.0)] // the source clock jumped far ahead of arrival
    public void BufferedPosition_RestartsFromArrivalTimeAfterAClockBreak(long sourceMs, double arrival)
    {
        // The second sample starts a new timeline at its arrival time, so reading arrival + 2.5
        // looks halfway between x 10 and x 20.
        var car = new BufferedPosition();
        car.Add(0, 0, 1000, 10);
        car.Add(10, 0, sourceMs, arrival);
        car.Add(20, 0, sourceMs + 1000, arrival + 1);

        Assert.Equal((15f, 0f), car.Read(arrival + 2.5));
    }

    [Fact]
    public void BufferedPosition_DoesNotInterpolateAcrossMoreThanFiveSeconds()
    {
        var car = new BufferedPosition();
        car.Add(0, 0, 1000, 10);
        car.Add(1, 0, 1100, 14);
        // Source times 1100 and 8000 are 6.9 s apart, more than five, so no blend is made across
        // that gap and the read gives the later x of 2.
        car.Add(2, 0, 8000, 18);

        Assert.Equal((2f, 0f), car.Read(18.5));
    }

    /// <summary>
    /// Team radio and committee calls get their own colour whatever their severity or label; a flag
    /// takes its colour from its label, matched here despite padding and lower case; incidents and
    /// decisions take theirs from severity.
    /// </summary>
    [Theory]
    [InlineData(RaceControlFeedType.TeamRadio, RaceControlSeverity.Danger, "RED", 0xFF0A84FFu)]
    [InlineData(RaceControlFeedType.CommitteeInterventionCall, RaceControlSeverity.Success, "GREEN", 0xFFBF5AF2u)]
    [InlineData(RaceControlFeedType.Flag, RaceControlSeverity.Success, " double_yellow ", 0xFFFFB800u)]
    [InlineData(RaceControlFeedType.Incident, RaceControlSeverity.Danger, "Track limits", 0xFFFF453Au)]
    [InlineData(RaceControlFeedType.Incident, RaceControlSeverity.Warning, "Track limits", 0xFFFFD60Au)]
    [InlineData(RaceControlFeedType.Decision, RaceControlSeverity.Success, "No further action", 0xFF30D158u)]
    [InlineData(RaceControlFeedType.Decision, RaceControlSeverity.Info, "No further action", 0xFF9BA3B2u)]
    public void RaceControlColor_FollowsTypeThenFlagLabelThenSeverity(
        RaceControlFeedType type, RaceControlSeverity severity, string label, uint expected)
        => Assert.Equal(expected, RaceControlPalette.Color(type, severity, label));

    [Fact]
    public void EmbeddedSession_HasChangedOnlyAgainstAKnownOtherSession()
    {
        var state = new EmbeddedSessionState();
        // Before any Commit no session is known, so nothing counts as changed; Reset returns to
        // that state.
        Assert.False(state.HasChanged("a"));

        state.Commit("a");
        Assert.False(state.HasChanged("a"));
        Assert.True(state.HasChanged("b"));

        state.Reset();
        Assert.False(state.HasChanged("b"));
    }

    /// <summary>
    /// A refresh is needed when the key differs from the committed one or when driver or track data
    /// is missing.
    /// </summary>
    [Theory]
    [InlineData("b", true, true, true)]
    [InlineData("a", false, true, true)]
    [InlineData("a", true, false, true)]
    [InlineData("a", true, true, false)]
    public void EmbeddedSession_NeedsRefreshForANewSessionOrMissingData(string key, bool hasDrivers, bool hasTrack, bool expected)
    {
        var state = new EmbeddedSessionState();
        state.Commit("a");

        Assert.Equal(expected, state.NeedsRefresh(key, hasDrivers, hasTrack));
    }
}
