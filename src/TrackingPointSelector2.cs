/*
 * Selects a pair of tracking points, a start and an end, with two axis choices and a smoothing
 * flag held as public fields.
 */
using System.Collections.Generic;
using Gallabex.PostureAssessment.TrackingPoints;

public sealed class TrackingPointSelector2 : ExerciseTrackingBase
{
    public TrackingPointType StartPoint;
    public TrackingPointType EndPoint;
    public AxisChoice FirstFilter;
    public AxisChoice SecondFilter;
    public bool IsSmoothed;

    public override IReadOnlyList<TrackingPointType> GetTrackingPointTypes()
    {
        // A new list is built on every call, with the start point before the end point; if the two
        // are equal, that point appears twice.
        List<TrackingPointType> types = new List<TrackingPointType>();
        types.Add( StartPoint );
        types.Add( EndPoint );
        return types;
    }
}
