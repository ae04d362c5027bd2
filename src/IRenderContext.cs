/// <summary>
/// Brushes come back as ExerciseResult, either per tracking session or as the default.
/// </summary>
internal interface IRenderContext
{
    void Begin(Placement placement);
    ExerciseResult GetBrush(TrackingSession session);
    ExerciseResult GetDefaultBrush();
}
