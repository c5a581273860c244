/*
 * Chooses the interval text shown for one driver in the timing table.
 */
using FenmeNex.Contracts.Timing;

namespace FenmeNex.Client.Core.Timing;

public static class TimingGapPresentation
{
    /// <summary>
    /// Retired, stopped, disqualified and not-classified drivers get an empty string. Position 1 or
    /// lower, or a blank interval, shows "--"; any other interval passes through unchanged.
    /// </summary>
    public static string Interval(int position, string interval, DriverRaceStatus status)
        => status is DriverRaceStatus.Retired or DriverRaceStatus.Stopped
            or DriverRaceStatus.Dsq or DriverRaceStatus.NotClassified
            ? string.Empty
            : position > 1 && !string.IsNullOrWhiteSpace(interval)
                ? interval
                : "--";
}
