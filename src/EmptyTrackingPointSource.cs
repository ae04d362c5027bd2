/*
 * Supplies a tracking-point source whose list of point types is always empty.
 */
using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;

internal sealed class EmptyTrackingPointSource : ExerciseTrackingBase
{
    public override IReadOnlyList<TrackingPointType> GetTrackingPointTypes()
    {
        // A new list is returned on each call, so callers may add to it without affecting later
        // results.
        return new List<TrackingPointType>();
    }
}
