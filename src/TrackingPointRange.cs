/// <summary>
/// Start and End are public and mutable; no ordering between them is enforced.
/// </summary>
internal sealed class TrackingPointRange : AngleRule
{
    public Gallabex.PostureAssessment.TrackingPoints.TrackingPointType Start;
    public Gallabex.PostureAssessment.TrackingPoints.TrackingPointType End;
}
