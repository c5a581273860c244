using FenmeNex.Contracts.Session;

namespace FenmeNex.Server.Stub.Race;

/// <summary>
/// A closed circuit outline in metres, drawn from the seed as a star-shaped polar curve (so it never crosses
/// itself), with a reference speed profile: cornering speed from the curvature, then traction and braking limits.
/// Positions are handled as a fraction of the lap distance, 0 being the start/finish line.
/// </summary>
public sealed class Track
{
    private const int Count = 400;
    // The drawn curves are gentler than real corners: a low lateral grip gives F1-like contrasts (about 300 km/h
    // on the straights, 100 to 150 km/h in the slowest corners once calibrated to the base lap time).
    private const double MaxSpeed = 95, LateralGrip = 8, Traction = 10, Braking = 38;
    private readonly double[] _x = new double[Count], _y = new double[Count];
    private readonly double[] _distance = new double[Count + 1];
    private readonly double[] _speed = new double[Count];
    // Cumulative reference time at each point as a fraction of the reference lap (1 at the line again).
    private readonly double[] _time = new double[Count + 1];

    public double Length { get; }
    public double TopSpeed { get; }

    public Track(double lengthMeters, double baseLapSeconds, Random random)
    {
        var harmonics = Enumerable.Range(2, 5)
            .Select(k => (K: k, A: random.NextDouble() * 0.32 / k, Phase: random.NextDouble() * Math.Tau))
            .ToArray();
        var aspect = 0.55 + random.NextDouble() * 0.3;
        for (var i = 0; i < Count; i++)
        {
            var theta = Math.Tau * i / Count;
            var r = 1 + harmonics.Sum(h => h.A * Math.Cos(h.K * theta + h.Phase));
            _x[i] = r * Math.Cos(theta);
            _y[i] = r * Math.Sin(theta) * aspect;
        }
        var raw = 0d;
        for (var i = 0; i < Count; i++)
        {
            raw += Segment(i);
        }
        var scale = lengthMeters / raw;
        for (var i = 0; i < Count; i++)
        {
            _x[i] *= scale;
            _y[i] *= scale;
        }
        for (var i = 0; i < Count; i++)
        {
            _distance[i + 1] = _distance[i] + Segment(i);
            var radius = Radius(_x[(i + Count - 1) % Count], _y[(i + Count - 1) % Count], _x[i], _y[i],
                _x[(i + 1) % Count], _y[(i + 1) % Count]);
            _speed[i] = Math.Min(MaxSpeed, Math.Sqrt(LateralGrip * radius));
        }
        Length = _distance[Count];
        for (var pass = 0; pass < 2; pass++)
        {
            for (var i = 0; i < Count; i++)
            {
                var next = (i + 1) % Count;
                _speed[next] = Math.Min(_speed[next], Math.Sqrt(Sq(_speed[i]) + 2 * Traction * Segment(i)));
            }
            for (var i = Count - 1; i >= 0; i--)
            {
                var next = (i + 1) % Count;
                _speed[i] = Math.Min(_speed[i], Math.Sqrt(Sq(_speed[next]) + 2 * Braking * Segment(i)));
            }
        }
        var lapTime = 0d;
        for (var i = 0; i < Count; i++)
        {
            lapTime += Segment(i) / ((_speed[i] + _speed[(i + 1) % Count]) / 2);
            _time[i + 1] = lapTime;
        }
        // Calibrate the profile so that the reference lap lasts the circuit's base lap time.
        for (var i = 0; i <= Count; i++)
        {
            _time[i] /= lapTime;
        }
        for (var i = 0; i < Count; i++)
        {
            _speed[i] *= lapTime / baseLapSeconds;
        }
        TopSpeed = _speed.Max();
    }

    public TrackLayout ToLayout()
    {
        var layout = new TrackLayout
        {
            StartFinish = new TrackPoint { X = (float)_x[0], Y = (float)_y[0] },
            MinX = (float)_x.Min() - 50, MinY = (float)_y.Min() - 50,
            MaxX = (float)_x.Max() + 50, MaxY = (float)_y.Max() + 50,
        };
        for (var i = 0; i < Count; i++)
        {
            layout.Centerline.Add(new TrackPoint { X = (float)_x[i], Y = (float)_y[i] });
        }
        return layout;
    }

    /// <summary>Lap distance fraction reached when the given fraction of the reference lap time has passed.</summary>
    public double FractionAtTime(double timeFraction)
    {
        timeFraction = Math.Clamp(timeFraction, 0, 1);
        var index = Array.BinarySearch(_time, timeFraction);
        if (index >= 0) return _distance[index] / Length;
        index = ~index - 1;
        var span = _time[index + 1] - _time[index];
        var u = span <= 0 ? 0 : (timeFraction - _time[index]) / span;
        return (_distance[index] + u * Segment(index)) / Length;
    }

    public double TimeAtFraction(double fraction)
    {
        var (index, u) = Locate(fraction);
        return _time[index] + u * (_time[index + 1] - _time[index]);
    }

    public (float X, float Y) PointAt(double fraction, double offsetMeters = 0)
    {
        var (index, u) = Locate(fraction);
        var next = (index + 1) % Count;
        var x = _x[index] + u * (_x[next] - _x[index]);
        var y = _y[index] + u * (_y[next] - _y[index]);
        if (offsetMeters != 0)
        {
            var length = Math.Max(1e-6, Segment(index));
            x += -(_y[next] - _y[index]) / length * offsetMeters;
            y += (_x[next] - _x[index]) / length * offsetMeters;
        }
        return ((float)x, (float)y);
    }

    /// <summary>Reference speed (m/s) at a lap fraction.</summary>
    public double SpeedAt(double fraction)
    {
        var (index, u) = Locate(fraction);
        return _speed[index] + u * (_speed[(index + 1) % Count] - _speed[index]);
    }

    private (int Index, double U) Locate(double fraction)
    {
        fraction -= Math.Floor(fraction);
        var distance = fraction * Length;
        var index = Array.BinarySearch(_distance, distance);
        if (index >= 0) return (Math.Min(index, Count - 1), 0);
        index = Math.Min(~index - 1, Count - 1);
        return (index, (distance - _distance[index]) / Math.Max(1e-9, Segment(index)));
    }

    private double Segment(int i) => Math.Sqrt(Sq(_x[(i + 1) % Count] - _x[i]) + Sq(_y[(i + 1) % Count] - _y[i]));

    private static double Radius(double ax, double ay, double bx, double by, double cx, double cy)
    {
        var a = Math.Sqrt(Sq(bx - cx) + Sq(by - cy));
        var b = Math.Sqrt(Sq(ax - cx) + Sq(ay - cy));
        var c = Math.Sqrt(Sq(ax - bx) + Sq(ay - by));
        var area2 = Math.Abs((bx - ax) * (cy - ay) - (cx - ax) * (by - ay));
        return area2 < 1e-9 ? double.MaxValue : a * b * c / (2 * area2);
    }

    private static double Sq(double value) => value * value;
}
