namespace FenmeNex.Client.Core.Timing;

/// <summary>
/// Interpolates local positions on the source chronometer after a short safety delay.
/// Finite snapshot intervals never reveal future target positions.
/// </summary>
public sealed class BufferedPosition
{
    // Two seconds absorbs gRPC arrival jitter while adding latency that pilots do not perceive.
    public const double DelaySeconds = 2.0;

    /// <summary>
    /// Holds at most 64 samples, with strictly increasing times.
    /// </summary>
    private readonly List<Sample> _samples = [];
    private long _sourceOrigin;
    private double _localOrigin;
    private double _lastArrival;
    private long _lastSourceMs;

    public void Add(float x, float y, long sourceMs, double arrivalSeconds)
    {
        // Non-finite input is dropped without touching any state.
        if (!float.IsFinite(x) || !float.IsFinite(y) || !double.IsFinite(arrivalSeconds)) return;
        if (_samples.Count == 0) { _sourceOrigin = sourceMs; _localOrigin = arrivalSeconds; }
        // Maps source time onto the local arrival clock. With the origin at 10 000 ms and 50.0 s,
        // a 10 500 ms sample lands at 50.5 s. A zero source time or origin falls back to arrival
        // time.
        var time = sourceMs > 0 && _sourceOrigin > 0
            ? _localOrigin + (sourceMs - _sourceOrigin) / 1000.0
            : arrivalSeconds;
        if (_samples.Count > 0)
        {
            var latest = _samples[^1];
            // The chronometer can contain two physical receptions with the same millisecond
            // timestamp, including two different positions for one car. Keep the most recent
            // position and resynchronise local reception timing when that clock phase resets.
            if (sourceMs == _lastSourceMs)
            {
                if (x != latest.X || y != latest.Y)
                {
                    _sourceOrigin = sourceMs;
                    _localOrigin = arrivalSeconds;
                    time = arrivalSeconds;
                }
            }

            // More than 5 s since the last arrival, or a mapped time over 5 s ahead of arrival,
            // restarts the buffer from this sample.
            if (arrivalSeconds - _lastArrival > 5 || time - arrivalSeconds > 5)
            {
                _samples.Clear(); _sourceOrigin = sourceMs; _localOrigin = arrivalSeconds; time = arrivalSeconds;
            }
            // Repeated source samples are redundant. A long apparent gap usually belongs to a
            // different clock phase.
            else if (time <= latest.Time || (x == latest.X && y == latest.Y)) return;
            else if (time - latest.Time > 5) _samples.Clear();
        }
        // Only accepted samples update these fields.
        _lastArrival = arrivalSeconds;
        _lastSourceMs = sourceMs;
        _samples.Add(new Sample(time, x, y));
        if (_samples.Count > 64) _samples.RemoveAt(0);
    }

    public (float X, float Y) Read(double nowSeconds)
    {
        if (_samples.Count == 0) return (0, 0);
        var target = nowSeconds - DelaySeconds;
        while (_samples.Count > 2 && _samples[1].Time <= target) _samples.RemoveAt(0);
        // Earlier samples were trimmed so that the first two bracket the target time.
        var first = _samples[0];
        // With one sample, or before the first one, the first position is held rather than
        // extrapolated.
        if (_samples.Count == 1 || target <= first.Time) return (first.X, first.Y);
        var second = _samples[1];
        // Add guarantees second.Time > first.Time. Clamping holds the second position once the
        // target passes it. For times 10.0 and 10.5 with a target of 10.2, progress is 0.4.
        double progress = Math.Clamp((target - first.Time) / (second.Time - first.Time), 0, 1);
        return ((float)(first.X + (second.X - first.X) * progress),
            (float)(first.Y + (second.Y - first.Y) * progress));
    }

    public void Clear() => _samples.Clear();

    private readonly record struct Sample(double Time, float X, float Y);
}
