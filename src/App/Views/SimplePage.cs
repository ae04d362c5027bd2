namespace App.Views
{
    /// <summary>
    /// Feedback page that shows one exercise with nothing added to the base item.
    /// </summary>
    sealed class SimplePage : ExerciseItem2
    {
        public SimplePage(AssessmentSession session, IExerciseInfo exercise) : base(session, exercise)
        {
        }
    }
}
