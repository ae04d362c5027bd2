internal static partial class ExerciseEvaluator
{
    public enum SideKind
    {
        None,
        Left,
        Right,
        Both,
        Front,
        LeftHidesRight,
        RightHidesLeft,
        LegsClosed
    }
}
