namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// Stored as Int32 in scan files and shown with its number in the scene options.
    /// </summary>
    public enum ExerciseId
    {
        Unknown,
        StandStillFaceView,
        StandStillSideView,
        SideBend,
        Squat,
        SquatLeft,
        SquatRight,
        BalanceLeftLeg,
        BalanceRightLeg
    }
}
