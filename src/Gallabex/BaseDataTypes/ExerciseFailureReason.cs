namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// Stored as Int32 in scan files; a number not defined here reads back as Unknown.
    /// </summary>
    public enum ExerciseFailureReason
    {
        None,
        Unknown,
        NoROI,
        ArmsNotCrossed,
        LegsInWrongPosition,
        LeftLegHidesRightLeg,
        RightLegHidesLeftLeg,
        SquatNoInitialPosition,
        SquatLeftEarlyKneeBend,
        SquatRightEarlyKneeBend,
        SquatBadShape,
        SquatTooDeep,
        SquatBadSpine,
        SquatNotDeepEnough,
        SquatNoFinalPosition,
        SquatNotCompleted
    }
}
