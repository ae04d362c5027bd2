internal static partial class ExerciseEvaluator
{
    public enum SideKind
    {
        None,
        Left,
        Right,
        Both,
        LeftHidesRight,
        RightHidesLeft,
        LegsClosed
    }
}
