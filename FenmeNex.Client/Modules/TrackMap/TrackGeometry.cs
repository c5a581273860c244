namespace FenmeNex.Client.Modules.TrackMap;

/// <summary>
/// Drawing constants of the track map.
/// </summary>
public static class TrackGeometry
{
    /// <summary>
    /// Half the length of the start/finish line, across the drawn track.
    /// </summary>
    public const double StartFinishHalfWidthMeters = 6.0;

    /// <summary>
    /// Extra length for the start/finish line, as the local curvature of the layout is unknown.
    /// </summary>
    public const double UnknownCurveMarginFactor = 1.25;
}
