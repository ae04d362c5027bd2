using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;

internal sealed class TrackingPointSource 
    : ExerciseTrackingBase
{
    public TrackingPointType PointType;

    /// <summary>
    /// Returns a new single-element list on every call.
    /// </summary>
    public override IReadOnlyList<TrackingPointType> 
        GetTrackingPointTypes()
    {
        var result = new List<TrackingPointType>();
        result.Add(PointType);
        return result;
    }

    public IEnumerable<Vector32> GetPointSamples( 
        ExerciseDataCache x, int begin, int end)
    {
        return x.EnumerateWindowFrames(exerciseId, PointType, begin, end);
    }
}
