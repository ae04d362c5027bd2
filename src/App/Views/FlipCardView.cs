namespace App.Views
{
    sealed class FlipCardView : ExerciseItem2
    {
        readonly ExerciseRecord record;
        readonly WeightedOffset frontStyle;
        readonly WeightedOffset alternateStyle;

        bool isFrontView;

        public FlipCardView(AssessmentSession session, IExerciseInfo exercise, WeightedOffset alternate) : base(session, exercise)
        {
            record = session.GetRecord().FindExercise(exercise.GetExerciseId());
            frontStyle = exercise.GetExerciseStyle();
            alternateStyle = alternate;
            IsFrontView = true;
        }

        public bool IsFrontView
        {
            get => isFrontView;
            set
            {
                // The offset is applied only when the value changes. The constructor's first set
                // from the default false therefore applies the front style exactly once.
                if (SetProperty(value, ref isFrontView, nameof(IsFrontView)))
                {
                    (isFrontView ? frontStyle : alternateStyle).ApplyDirectionalOffset(GetSkeletonView(), record);
                }
            }
        }
    }
}
