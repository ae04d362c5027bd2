using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// The distance between two tracked points, measured in the plane that
/// StressTransforms.SelectComponentPair gives for the axis, between the centroids of their tracked
/// samples over all the given frame ranges.
/// </summary>
public sealed class PointPairDistanceScore : ExerciseSource<double>
{
    private readonly AxisChoice axis;
    private readonly FrameRange[] ranges;

    public PointPairDistanceScore(string name, ExerciseId exerciseId, TrackingPointType firstPoint, TrackingPointType secondPoint, AxisChoice axis, FrameRange[] ranges)
        : base(name, new TrackedPointPair { exerciseId = exerciseId, FirstPoint = firstPoint, SecondPoint = secondPoint })
    {
        this.axis = axis;
        this.ranges = ranges;
    }

    /// <summary>
    /// Centroid throws when a point has no tracked sample in the ranges.
    /// </summary>
    protected override double CreateValue()
    {
        TrackedPointPair pair = (TrackedPointPair)GetSource();
        Vector32 first = StatsExtensions.Centroid(GetSamples(pair.FirstPoint));
        Vector32 second = StatsExtensions.Centroid(GetSamples(pair.SecondPoint));
        return (StressTransforms.SelectComponentPair(axis, second) - StressTransforms.SelectComponentPair(axis, first)).Length();
    }

    private IEnumerable<Vector32> GetSamples(TrackingPointType point)
    {
        return ranges.SelectMany(range => context.Payload.EnumerateWindowFrames(GetExerciseId(), point, range.StartFrame, range.EndFrame));
    }
}
