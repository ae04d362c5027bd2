/// <summary>
/// Lists the tracking point types it offers and returns a TrackedValue for a given type and frame
/// index, or null when there is none.
/// </summary>
public interface ITrackingPointSource
{
    System.Collections.Generic.IEnumerable<Gallabex.PostureAssessment.TrackingPoints.TrackingPointType> GetTrackingPointTypes();
    System.Nullable<TrackedValue> GetTrackedValue(
        Gallabex.PostureAssessment.TrackingPoints.TrackingPointType type,
        System.Int32 frame);
}
