/// <summary>
/// Describes an exercise by caption, subcaption, id, description and style, and supplies an action
/// that takes a PostureReportBuilder and a WPF DrawingContext.
/// </summary>
internal interface IExerciseInfo
{
    System.String Caption { get; }
    System.String SubCaption { get; }
    Gallabex.BaseDataTypes.ExerciseId GetExerciseId();
    System.Action<PostureReportBuilder, System.Windows.Media.DrawingContext> GetDrawAction();
    WeightedOffset GetExerciseStyle();
    System.String GetDescription();
}
