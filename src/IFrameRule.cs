/// <summary>
/// A rule checked frame by frame: each tracking session gives an ExerciseResult, and so does the
/// end of the exercise.
/// </summary>
internal interface IFrameRule
{
    void Begin(Placement placement);
    ExerciseResult CheckFrame(TrackingSession session);
    ExerciseResult GetFinalResult();
}
