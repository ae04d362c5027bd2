/// <summary>
/// Start and End are public and mutable; no ordering between them is enforced.
/// </summary>
internal sealed class TrackingPointRange : AngleRule
{
    public Gallabex.PostureAssessment.TrackingPoints.TrackingPointType Start;
    public Gallabex.PostureAssessment.TrackingPoints.TrackingPointType End;

    /// <summary>
    /// The pair and the reference pair, so the cache holds all four points the angle change reads.
    /// </summary>
    public override System.Collections.Generic.IReadOnlyList<Gallabex.PostureAssessment.TrackingPoints.TrackingPointType> GetTrackingPointTypes()
    {
        return new[] { FirstPoint, SecondPoint, Start, End };
    }
}
