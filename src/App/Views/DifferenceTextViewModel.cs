namespace App.Views
{
    sealed class DifferenceTextViewModel : ExerciseItem2
    {
        public DifferenceTextViewModel(AssessmentSession session, IExerciseInfo exercise) : base(session, exercise)
        {
            // The line break inside the verbatim string puts the data-source text on its own line
            // under the label.
            ExtraText = @$"{Gallabex.Feedback.Properties.Resources.Difference}
{session.GetDataSource().GetSideBendDifference()}";
        }
    }
}
