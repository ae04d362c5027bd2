/// <summary>
/// Adds GetSecondExerciseId and GetSecondDrawAction beside the same-typed IExerciseInfo members.
/// </summary>
internal interface IExerciseView : IExerciseInfo
{
    Gallabex.BaseDataTypes.ExerciseId GetSecondExerciseId();
    System.Action<PostureReportBuilder, System.Windows.Media.DrawingContext> GetSecondDrawAction();
}
