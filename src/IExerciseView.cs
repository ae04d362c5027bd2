/// <summary>
/// Adds GetExerciseId2 and GetDrawAction2 beside the same-typed IExerciseInfo members.
/// </summary>
internal interface IExerciseView : IExerciseInfo
{
    Gallabex.BaseDataTypes.ExerciseId GetExerciseId2();
    System.Action<PostureReportBuilder, System.Windows.Media.DrawingContext> GetDrawAction2();
}
