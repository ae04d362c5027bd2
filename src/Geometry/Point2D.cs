using System;

/// <summary>
/// A 2-D point or vector of doubles (pixels or plot units, depending on the caller).
/// </summary>
public struct Point2D
{
    public double X;
    public double Y;

    public Point2D(double x, double y)
    {
        X = x;
        Y = y;
    }

    public static readonly Point2D Zero = new Point2D(0d, 0d);

    /// <summary>
    /// Both coordinates NaN.
    /// </summary>
    public static readonly Point2D Invalid = new Point2D(double.NaN, double.NaN);

    public double Length()
    {
        return Math.Sqrt(X * X + Y * Y);
    }

    public void Add(Point2D other)
    {
        X += other.X;
        Y += other.Y;
    }

    public static double Distance(Point2D a, Point2D b)
    {
        return Math.Sqrt(DistanceSquared(a, b));
    }

    /// <summary>
    /// The angle in radians, from 0 to π/2, between the lines along a and b, whichever way each of
    /// them points. StressTransforms.ComputeShearComponent gives it its sign.
    /// </summary>
    public static double Distance(ref Point2D a, ref Point2D b)
    {
        return Math.Atan2(Math.Abs(a.X * b.Y - a.Y * b.X), Math.Abs(a.X * b.X + a.Y * b.Y));
    }

    public static double DistanceSquared(Point2D a, Point2D b)
    {
        double dx = a.X - b.X;
        double dy = a.Y - b.Y;
        return dx * dx + dy * dy;
    }

    public static Point2D operator +(Point2D a, Point2D b)
    {
        return new Point2D(a.X + b.X, a.Y + b.Y);
    }

    public static Point2D operator -(Point2D a, Point2D b)
    {
        return new Point2D(a.X - b.X, a.Y - b.Y);
    }

    public static Point2D operator *(Point2D a, double factor)
    {
        return new Point2D(a.X * factor, a.Y * factor);
    }

    public static Point2D operator *(double factor, Point2D a)
    {
        return new Point2D(a.X * factor, a.Y * factor);
    }

    public static Point2D operator /(Point2D a, double divisor)
    {
        return new Point2D(a.X / divisor, a.Y / divisor);
    }

    public static bool operator ==(Point2D a, Point2D b)
    {
        return a.X == b.X && a.Y == b.Y;
    }

    public static bool operator !=(Point2D a, Point2D b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Point2D other && this == other;
    }

    public override int GetHashCode()
    {
        return X.GetHashCode() ^ (Y.GetHashCode() * 397);
    }
}
