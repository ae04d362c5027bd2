/*
 * Tracks exactly two configured tracking point types. Each reading and value accessor forwards one
 * of the two types to the base class's lookups against the given exercise cache.
 */
using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;

public class TrackedPointPair : ExerciseTrackingBase
{
    /// <summary>
    /// Both public fields default to the enum's zero value until assigned.
    /// </summary>
    public TrackingPointType FirstPoint;

    public TrackingPointType SecondPoint;

    /// <summary>
    /// Builds a new list on each call, always with FirstPoint before SecondPoint; if both fields
    /// are equal, the type appears twice.
    /// </summary>
    public override IReadOnlyList<TrackingPointType> GetTrackingPointTypes()
    {
        return new List<TrackingPointType>
        {
            FirstPoint, SecondPoint
        };
    }

    public IReadOnlyList<Vector32> GetFirstReadings(ExerciseDataCache cache)
    {
        return GetTrackingPoints(cache, FirstPoint);
    }

    public IReadOnlyList<Vector32> GetSecondReadings(ExerciseDataCache cache)
    {
        return GetTrackingPoints(cache, SecondPoint);
    }

    /// <summary>
    /// Despite the name, this returns the base class's tracked values for FirstPoint;
    /// GetSecondAngles does the same for SecondPoint.
    /// </summary>
    public IReadOnlyList<TrackedValue> GetFirstAngles(ExerciseDataCache cache)
    {
        return GetTrackedValues(cache, FirstPoint);
    }

    public IReadOnlyList<TrackedValue> GetSecondAngles(ExerciseDataCache cache)
    {
        return GetTrackedValues(cache, SecondPoint);
    }
}
