internal static partial class ExerciseEvaluator
{
    /// <summary>
    /// ClassifyPose gives Left when the right ankle lies in front of the left one, towards the
    /// sensor for someone facing it, as in the squat and the balance on the left leg, whose free
    /// right leg is held forward; Right is the other way round. The leg in front is the nearer one
    /// and hides the other, so RightHidesLeft is Left and LeftHidesRight is Right, and
    /// LegPositionValidator then checks the rows down to the hidden leg's ankle. Nothing gives
    /// LegsClosed.
    /// </summary>
    public enum SideKind
    {
        None,
        Left,
        Right,
        Both,
        LegsClosed,
        RightHidesLeft = Left,
        LeftHidesRight = Right
    }
}
