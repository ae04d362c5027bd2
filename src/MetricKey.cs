/// <summary>
/// Selects the handler that computes a measure. The configuration names are aliases of the handler
/// names for the same source type, so a configured source finds its handler.
/// </summary>
public enum MetricKey
{
    LowestPoint,
    AverageOffset,
    PointDifference,
    Angle,
    AngleChange,
    PathLength,
    TrackedAngle,
    TrackedDistance,
    Position = AverageOffset,
    PlanePosition = AverageOffset,
    Point = LowestPoint,
    SinglePoint = AverageOffset,
    PointSelection = PointDifference,
    PointSet = PathLength,
    Thresholds = TrackedAngle,
    Smoothing = TrackedDistance
}
