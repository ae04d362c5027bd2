using System.Collections.Generic;

using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// Averages the tracked values of a single body tracking point over the frames of an exercise.
/// </summary>
public sealed class TrackingPointAverage : TrackedExercise<Vector32>
{
    private TrackingPointType trackingPointType;

    /// <summary>
    /// Creates a new tracking point average.
    /// </summary>
    /// <param name="friendlyName">Friendly name</param>
    /// <param name="exercise">Exercise upon which the value is computed</param>
    /// <param name="trackingPointType">The body tracking point whose values are averaged.</param>
    public TrackingPointAverage(
            string friendlyName, ExerciseId exercise, TrackingPointType trackingPointType) :
        base(friendlyName, exercise, new TrackingPointType[] { trackingPointType })
    {
        this.trackingPointType = trackingPointType;
    }

    /// <summary>
    /// Computes the average of the tracked values of the tracking point.
    /// </summary>
    protected override Vector32 CreateValue()
    {
        IReadOnlyList<TrackedValue> trackingPointValues =
            frameSink.GetSamples(GetExerciseId(), trackingPointType);

        // Calculate the average based on the tracked points only
        Vector32 sumDistanceFromTrackingPoint = Vector32.Zero;
        int estimatedPointsCount = 0;
        for (int i = 0; i < trackingPointValues.Count; ++i)
        {
            if (trackingPointValues[i].IsTracked())
            {
                estimatedPointsCount++;
                sumDistanceFromTrackingPoint += trackingPointValues[i].Value;
            }
        }
        // Only tracked frames count, so if none is tracked, including an empty list, the result is
        // Vector32.Zero, which cannot be told apart from a real zero average.
        if (estimatedPointsCount <= 0) return Vector32.Zero;
        // Example: tracked values (2,0,0) and (4,0,0) plus one untracked frame average to (3,0,0).
        return sumDistanceFromTrackingPoint / (double)estimatedPointsCount;
    }
}
