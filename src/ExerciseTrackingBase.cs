/*
 * Base for per-exercise tracking: subclasses name the tracking point types they use, and the
 * overridable defaults fetch frames or samples for one type from the cache, keyed by the
 * exerciseId field.
 */
using System.Collections.Generic;
using Gallabex.BaseDataTypes;

public abstract class ExerciseTrackingBase
{
    public MetricKey pointSource;
    public ExerciseId exerciseId;

    public abstract IReadOnlyList<Gallabex.PostureAssessment.TrackingPoints.TrackingPointType> GetTrackingPointTypes();

    /// <summary>
    /// The cache is queried with exerciseId, so that field must be set before calling.
    /// </summary>
    public virtual IReadOnlyList<Vector32> GetTrackingPoints(ExerciseDataCache cache, Gallabex.PostureAssessment.TrackingPoints.TrackingPointType trackingPointType) =>
        cache.GetWindowFrames(exerciseId, trackingPointType);

    /// <summary>
    /// Uses the cache's checked sample lookup rather than the frame lookup above.
    /// </summary>
    public virtual IReadOnlyList<TrackedValue> GetTrackedValues(ExerciseDataCache cache, Gallabex.PostureAssessment.TrackingPoints.TrackingPointType trackingPointType) =>
        cache.GetWindowSamplesChecked(exerciseId, trackingPointType);
}
