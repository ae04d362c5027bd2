/*
 * Holds the frame range recorded for each exercise, plus a repetition count and target, and
 * resolves an exercise id to the range it covers. Every range field starts as FrameRange.Empty, so
 * an exercise that was never recorded yields that value.
 */
using Gallabex.BaseDataTypes;

public sealed class ExerciseRanges
{
    public int RepCount;
    public int RepTarget;
    public FrameRange SideBendLeft = FrameRange.Empty;
    public FrameRange SideBendRight = FrameRange.Empty;
    public FrameRange StandStillFaceView = FrameRange.Empty;
    public FrameRange BalanceLeftLeg = FrameRange.Empty;
    public FrameRange BalanceRightLeg = FrameRange.Empty;
    public FrameRange Squat = FrameRange.Empty;
    public FrameRange SquatLeft = FrameRange.Empty;
    public FrameRange SquatRight = FrameRange.Empty;

    public static FrameRange RangeFor(ExerciseRanges ranges, ExerciseId exerciseId)
    {
        switch (exerciseId)
        {
            case ExerciseId.BalanceLeftLeg:
                return ranges.BalanceLeftLeg;
            case ExerciseId.BalanceRightLeg:
                return ranges.BalanceRightLeg;
            case ExerciseId.SideBend:
                // Side bends have no single field: the result is the union of the left and right
                // ranges, both passed by reference.
                return FrameRange.Union(ref ranges.SideBendLeft, ref ranges.SideBendRight);
            case ExerciseId.Squat:
                return ranges.Squat;
            case ExerciseId.SquatLeft:
                return ranges.SquatLeft;
            case ExerciseId.SquatRight:
                return ranges.SquatRight;
            case ExerciseId.StandStillFaceView:
                return ranges.StandStillFaceView;
            default:
                // Unlisted ids get default(FrameRange) rather than the FrameRange.Empty value the
                // stored ranges start with.
                return default(FrameRange);
        }
    }
}
