using System.Collections.Generic;

/// <summary>
/// Treats two points as equal when both X and Y match within the tolerance held by DoubleTolerance.
/// The default is 0.000001.
/// </summary>
internal sealed class ToleranceComparer: IEqualityComparer<Point2D> {
  private readonly DoubleTolerance tolerance;
  public ToleranceComparer(double a = 0.000001) {
    tolerance = new DoubleTolerance(a);
  }
  public double GetTolerance() {
    return tolerance.GetTolerance();
  }
  public bool Equals(Point2D a, Point2D s) {
    return tolerance.Equals(a.X, s.X) && tolerance.Equals(a.Y, s.Y);
  }
  public int GetHashCode(Point2D a) {
    // XOR is symmetric, so (X, Y) and (Y, X) share a hash code. Equals still tells them apart, so
    // only hash buckets are shared.
    return tolerance.GetHashCode(a.X) ^ tolerance.GetHashCode(a.Y);
  }
}
