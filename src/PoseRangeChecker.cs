using Gallabex.BaseDataTypes;

/// <summary>
/// Checks the tracked points of exercise sets and logs matching sets.
/// </summary>
internal static class PoseRangeChecker
{
    private static Logger logger = new Logger("PRELOG");

    /// <summary>
    /// The end frame is exclusive, and each frame index selects a set. Both bounds must lie within
    /// GetSets(). Sets are logged 1-based, so r = 0 is logged as Set 1.
    /// </summary>
    public static void LogExerciseRanges(
        ExerciseRecord exportData, FrameRange range )
    {
        ExerciseId exercise;
        for( int r = range.StartFrame; r < range.EndFrame; ++r)
        {
            if (HasTrackedRange( 
                exportData.GetSets()[r].GetPrimaryStore()))
            {
                exercise = exportData.GetExerciseId();
                logger.Info("PRELOG: {0} Set: {1}",
                    new object[] { exercise.ToString(), r + 1 });
            }
        }
    }

    /// <summary>
    /// True when either block pair is ordered: 12 before 16 is checked first, then 4 before 8. The
    /// second pair is read only if the first fails.
    /// </summary>
    public static bool HasTrackedRange(StateSnapshot tracking)
    {
        if (HasTrackedRange(
            tracking, 
            12,
            16))
        {
            return true;
        }

        if (HasTrackedRange(
            tracking,
            4,
            8))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Strict comparison: equal Y values do not match. Both indices must exist in the snapshot's
    /// blocks.
    /// </summary>
    private static bool HasTrackedRange(
        StateSnapshot tracking, int t1, int t2)
    {
        var x0 = tracking.GetBlocks()[t1].Y;
        var x1 = tracking.GetBlocks()[t2].Y;
        return x0 < x1;
    }
}
