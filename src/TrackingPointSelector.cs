/*
 * An exercise tracker whose point types are whatever list is assigned to TrackingPoints; the
 * override returns that list unchanged, or null if it was never set.
 */
using Gallabex.PostureAssessment;
using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;

internal sealed class TrackingPointSelector : ExerciseTrackingBase
{
    public IReadOnlyList<TrackingPointType> TrackingPoints;

    public override IReadOnlyList<TrackingPointType> GetTrackingPointTypes()
    {
        return this.TrackingPoints;
    }
}
