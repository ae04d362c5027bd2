/*
 * Evaluates one recorded assessment session from tracked joint positions and collects failure
 * messages into an EvaluationResult. It requires exactly one recording of each expected exercise,
 * then checks the side bend, the two-legged squat, the two lateral squats and the two single-leg
 * balances. Each check reads per-frame joint dictionaries through GetFrameLandmarks and turns them
 * into one number per frame: trunk angle, leg-bend value, hip depth or stance score. Small run and
 * edge detectors then scan that series for the frame range of the movement. The lateral pair and
 * the balance pair are each judged together, and when both recordings show the side opposite to
 * their labels, the records are relabelled in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;

internal static partial class ExerciseEvaluator
{
    private static readonly Logger Log;
    /// <summary>Spine shoulder and both hips (Kinect joints 20, 12, 16).</summary>
    public static readonly IEnumerable<int> SideBendJointIds = new[] { 12, 16, 20 };
    /// <summary>Both hips and ankles, which ClassifyFrame reads.</summary>
    public static readonly IEnumerable<int> BalanceJointIds = new[] { 12, 14, 16, 18 };
    /// <summary>
    /// Any of these failure reasons makes the balance classifiers return Unknown without reading
    /// frames. They are the live leg-position failures, after which the leg joints cannot be
    /// trusted.
    /// </summary>
    private static readonly ExerciseFailureReason[] BalanceBlockingReasons =
    {
        ExerciseFailureReason.LegsInWrongPosition,
        ExerciseFailureReason.LeftLegHidesRightLeg,
        ExerciseFailureReason.RightLegHidesLeftLeg
    };
    /// <summary>Hips, knees and ankles of both legs.</summary>
    public static readonly IEnumerable<int> SquatJointIds = new[] { 12, 13, 14, 16, 17, 18 };
    /// <summary>
    /// Any of these failure reasons makes the squat classifiers return Unknown without reading
    /// frames. As for the balance, these are the leg-position failures.
    /// </summary>
    private static readonly ExerciseFailureReason[] SquatBlockingReasons =
    {
        ExerciseFailureReason.LegsInWrongPosition,
        ExerciseFailureReason.LeftLegHidesRightLeg,
        ExerciseFailureReason.RightLegHidesLeftLeg
    };

    /// <summary>
    /// Runs every exercise check in a fixed order and never stops early: a failure only clears
    /// success and adds a message, so one call reports all problems at once. placement is passed by
    /// reference to each classifier in turn, so any change a callee makes to it is seen by the
    /// later checks. Returns the same value it stores in result.IsValid; SquatPassed and
    /// BalancePassed carry the pair outcomes separately.
    /// </summary>
    public static bool EvaluateExerciseRecord(Record record, ref Placement placement, out EvaluationResult result)
    {
        bool success = true;

        // The result is created before any lookup because the ref helpers below add their messages
        // straight into result.Messages.
        result = new EvaluationResult(false);

        ExerciseRecord standStillFaceView;
        // The face-view recording is only checked for being present exactly once; nothing in it is
        // analysed.
        if (!FindOneUnfailedExercise(record, ExerciseId.StandStillFaceView, out standStillFaceView, ref result))
            success = false;

        // Side bend.
        ExerciseRecord sideBend;
        // TryGetSideBend needs the trunk to lean past upright in both directions, with each hold
        // lasting at least half a second; the detected ranges are discarded here and only the
        // yes/no answer is used.
        if (!FindOneUnfailedExercise(record, ExerciseId.SideBend, out sideBend, ref result))
            success = false;
        else if (!TryGetSideBend(sideBend, ref placement, out FrameRange bendMinimumRange, out FrameRange bendMaximumRange, out int bendMinimumIndex, out int bendMaximumIndex))
        {
            // The resolved format string has one placeholder, filled with the exercise's display
            // name; the same format is reused for every detection failure in this method.
            result.Messages.Add(
                new EvaluationResult.FailureMessage(
                    ExerciseId.SideBend,
                    string.Format(
                        StringTable.Resolve(1922772085),
                        EnumHelper.GetEnumDisplayName(ExerciseId.SideBend, (CultureInfo)null))));
            success = false;
        }

        // Squat.
        ExerciseRecord squat;
        FrameRange range;
        if (!FindOneUnfailedExercise(record, ExerciseId.Squat, out squat, ref result))
            success = false;
        else if (ClassifySquat(squat, ref placement, out range) != ExerciseId.Squat)
        {
            result.Messages.Add(
                new EvaluationResult.FailureMessage(
                    ExerciseId.Squat,
                    string.Format(
                        StringTable.Resolve(1922772085),
                        EnumHelper.GetEnumDisplayName(ExerciseId.Squat, (CultureInfo)null))));
            success = false;
        }

        // Lateral squat.
        ExerciseId leftLateralResult = ExerciseId.Unknown;
        string leftLateralFailureMessage = null;
        ExerciseRecord squatLeft;
        // The lateral squats use the string overload so the lookup message is held back: the
        // exercise id it is finally reported under depends on whether the pair turns out swapped.
        if (!FindOneUnfailedExercise(record, ExerciseId.SquatLeft, out squatLeft, ref leftLateralFailureMessage))
            success = false;
        else
            leftLateralResult = ClassifySquat(squatLeft, ref placement, out range);

        ExerciseId rightLateralResult = ExerciseId.Unknown;
        string rightLateralFailureMessage = null;
        ExerciseRecord squatRight;
        if (!FindOneUnfailedExercise(record, ExerciseId.SquatRight, out squatRight, ref rightLateralFailureMessage))
            success = false;
        else
            rightLateralResult = ClassifySquat(squatRight, ref placement, out range);

        // SquatPassed reflects only the lateral pair; a failed two-legged squat lowers success but
        // does not touch this flag.
        result.SquatPassed = false;

        // The recording labelled SquatLeft supplies the First flags and the one labelled
        // SquatRight the Second flags; a missing recording or any other classification contributes
        // no flag. Example: left recording classified SquatLeft and right recording classified
        // SquatRight gives FirstLeft | SecondRight, the straight pair.
        SideOutcome lateralOutcome = SideOutcome.None;
        if (leftLateralResult == ExerciseId.SquatRight)
            lateralOutcome = SideOutcome.FirstRight;
        else if (leftLateralResult == ExerciseId.SquatLeft)
            lateralOutcome = SideOutcome.FirstLeft;

        if (rightLateralResult == ExerciseId.SquatRight)
            lateralOutcome |= SideOutcome.SecondRight;
        else if (rightLateralResult == ExerciseId.SquatLeft)
            lateralOutcome |= SideOutcome.SecondLeft;

        // All nine combinations of the two flag groups are handled. Swapped means the detected
        // sides are the reverse of the labels; a one-sided result counts as swapped when the side
        // seen is opposite to its own label, so the missing partner is reported under the other
        // id.
        bool isLateralSwapped = false;
        switch (lateralOutcome)
        {
            // Both recordings are valid but mirrored; this passes after the relabelling below.
            case SideOutcome.FirstRight | SideOutcome.SecondLeft:
                isLateralSwapped = true;
                break;

            // Only the first recording was seen as left, or both show the left side, so the right
            // recording is blamed. A message already set by the lookup is kept instead of the
            // generic one.
            case SideOutcome.FirstLeft:
            case SideOutcome.FirstLeft | SideOutcome.SecondLeft:
                if (rightLateralFailureMessage == null)
                    rightLateralFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            // Mirror of the case above: the second recording shows the right side and the first
            // recording is blamed.
            case SideOutcome.SecondRight:
            case SideOutcome.FirstRight | SideOutcome.SecondRight:
                if (leftLateralFailureMessage == null)
                    leftLateralFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            // Only the second recording gave a side and it is left, so that recording is taken as
            // the left squat; the first recording is blamed and, being swapped, is reported as
            // SquatRight.
            case SideOutcome.SecondLeft:
                isLateralSwapped = true;
                if (leftLateralFailureMessage == null)
                    leftLateralFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            // Only the first recording gave a side and it is right, so it is taken as the right
            // squat; the second recording is blamed and is reported as SquatLeft.
            case SideOutcome.FirstRight:
                isLateralSwapped = true;
                if (rightLateralFailureMessage == null)
                    rightLateralFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            // Neither recording produced a side, so both are blamed.
            case SideOutcome.None:
                if (leftLateralFailureMessage == null)
                    leftLateralFailureMessage = StringTable.Resolve(1922772085);
                if (rightLateralFailureMessage == null)
                    rightLateralFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            case SideOutcome.FirstLeft | SideOutcome.SecondRight:
                break;
        }

        // Passes for the straight pair and for the mirrored pair; every other combination fails.
        result.SquatPassed = lateralOutcome == (SideOutcome.FirstLeft | SideOutcome.SecondRight) || lateralOutcome == (SideOutcome.FirstRight | SideOutcome.SecondLeft);

        // SetExerciseId changes the records themselves, so after this call the record collection
        // carries the detected sides rather than the recorded labels. A recording the lookup did
        // not find is null and is skipped.
        if (isLateralSwapped)
        {
            if (squatLeft != null)
                squatLeft.SetExerciseId(ExerciseId.SquatRight);

            if (squatRight != null)
                squatRight.SetExerciseId(ExerciseId.SquatLeft);
        }

        // The message is formatted with the display name of the id the recording ends up with, so
        // after a swap the left recording's problem is reported under SquatRight.
        if (leftLateralFailureMessage != null)
        {
            var id = isLateralSwapped ? ExerciseId.SquatRight : ExerciseId.SquatLeft;
            result.Messages.Add(new EvaluationResult.FailureMessage(id, string.Format(leftLateralFailureMessage, EnumHelper.GetEnumDisplayName(id, (CultureInfo)null))));
        }
        if (rightLateralFailureMessage != null)
        {
            var id = isLateralSwapped ? ExerciseId.SquatLeft : ExerciseId.SquatRight;
            result.Messages.Add(new EvaluationResult.FailureMessage(id, string.Format(rightLateralFailureMessage, EnumHelper.GetEnumDisplayName(id, (CultureInfo)null))));
        }

        // Balance.
        ExerciseId balanceLeftResult = ExerciseId.Unknown;
        string balanceLeftFailureMessage = null;
        ExerciseRecord balanceLeftLeg;
        // The balance pair follows the same pairing, swapping and blaming rules as the lateral
        // squats, with BalanceLeftLeg as the first recording and BalanceRightLeg as the second.
        if (!FindOneUnfailedExercise(record, ExerciseId.BalanceLeftLeg, out balanceLeftLeg, ref balanceLeftFailureMessage))
            success = false;
        else
            balanceLeftResult = ClassifyBalance(balanceLeftLeg, ref placement, out range);

        ExerciseId balanceRightResult = ExerciseId.Unknown;
        string balanceRightFailureMessage = null;
        ExerciseRecord balanceRightLeg;
        if (!FindOneUnfailedExercise(record, ExerciseId.BalanceRightLeg, out balanceRightLeg, ref balanceRightFailureMessage))
            success = false;
        else
            balanceRightResult = ClassifyBalance(balanceRightLeg, ref placement, out range);

        SideOutcome balanceOutcome = SideOutcome.None;
        if (balanceLeftResult == ExerciseId.BalanceRightLeg)
            balanceOutcome = SideOutcome.FirstRight;
        else if (balanceLeftResult == ExerciseId.BalanceLeftLeg)
            balanceOutcome = SideOutcome.FirstLeft;

        if (balanceRightResult == ExerciseId.BalanceRightLeg)
            balanceOutcome |= SideOutcome.SecondRight;
        else if (balanceRightResult == ExerciseId.BalanceLeftLeg)
            balanceOutcome |= SideOutcome.SecondLeft;

        bool isBalanceSwapped = false;
        switch (balanceOutcome)
        {
            case SideOutcome.FirstRight | SideOutcome.SecondLeft:
                isBalanceSwapped = true;
                break;

            case SideOutcome.FirstLeft:
            case SideOutcome.FirstLeft | SideOutcome.SecondLeft:
                if (balanceRightFailureMessage == null)
                    balanceRightFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            case SideOutcome.SecondRight:
            case SideOutcome.FirstRight | SideOutcome.SecondRight:
                if (balanceLeftFailureMessage == null)
                    balanceLeftFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            case SideOutcome.SecondLeft:
                isBalanceSwapped = true;
                if (balanceLeftFailureMessage == null)
                    balanceLeftFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            case SideOutcome.FirstRight:
                isBalanceSwapped = true;
                if (balanceRightFailureMessage == null)
                    balanceRightFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            case SideOutcome.None:
                if (balanceLeftFailureMessage == null)
                    balanceLeftFailureMessage = StringTable.Resolve(1922772085);
                if (balanceRightFailureMessage == null)
                    balanceRightFailureMessage = StringTable.Resolve(1922772085);
                success = false;
                break;

            case SideOutcome.FirstLeft | SideOutcome.SecondRight:
                break;
        }

        // As for the squats, only the straight pair or the mirrored pair passes.
        result.BalancePassed = balanceOutcome == (SideOutcome.FirstLeft | SideOutcome.SecondRight) || balanceOutcome == (SideOutcome.FirstRight | SideOutcome.SecondLeft);

        if (isBalanceSwapped)
        {
            if (balanceLeftLeg != null)
                balanceLeftLeg.SetExerciseId(ExerciseId.BalanceRightLeg);

            if (balanceRightLeg != null)
                balanceRightLeg.SetExerciseId(ExerciseId.BalanceLeftLeg);
        }

        if (balanceLeftFailureMessage != null)
        {
            var id = isBalanceSwapped ? ExerciseId.BalanceRightLeg : ExerciseId.BalanceLeftLeg;
            result.Messages.Add(new EvaluationResult.FailureMessage(id, string.Format(balanceLeftFailureMessage, EnumHelper.GetEnumDisplayName(id, (CultureInfo)null))));
        }
        if (balanceRightFailureMessage != null)
        {
            var id = isBalanceSwapped ? ExerciseId.BalanceLeftLeg : ExerciseId.BalanceRightLeg;
            result.Messages.Add(new EvaluationResult.FailureMessage(id, string.Format(balanceRightFailureMessage, EnumHelper.GetEnumDisplayName(id, (CultureInfo)null))));
        }

        // IsValid is set only here, so it stays false until the whole method has run.
        result.IsValid = success;

        return success;
    }

    /// <summary>
    /// Wraps the string overload and adds a lookup failure straight to result. Unlike the messages
    /// built in EvaluateExerciseRecord, this one fills the placeholder with the enum value itself,
    /// not its display name.
    /// </summary>
    private static bool FindOneUnfailedExercise(Record record, ExerciseId id, out ExerciseRecord exercise, ref EvaluationResult result)
    {
        string message = null;
        if (FindOneUnfailedExercise(record, id, out exercise, ref message))
            return true;

        result.Messages.Add(new EvaluationResult.FailureMessage(id, string.Format(message, id)));
        return false;
    }

    /// <summary>
    /// True if exactly one exercise with the given id was found.
    /// True does *NOT* mean that the exercise was performed correctly.
    /// </summary>
    private static bool FindOneUnfailedExercise(Record record, ExerciseId id, out ExerciseRecord exercise, ref string message)
    {
        // Matches on each record's current id, so a record relabelled earlier is found under its
        // new id.
        IEnumerable<ExerciseRecord> matches = record.Exercises.Where(E => E.GetExerciseId() == id);
        // Zero matches and more than one match give different messages; in both cases exercise is
        // null and the caller must not use it.
        if (matches.Count() < 1)
        {
            message = StringTable.Resolve(1922772014);
            exercise = null;
            return false;
        }
        else if (matches.Count() > 1)
        {
            message = StringTable.Resolve(1922771984);
            exercise = null;
            return false;
        }

        // Reached only with exactly one match, so Single cannot throw here. The query is deferred
        // and is enumerated again by each Count and by Single.
        exercise = matches.Single();
        return true;
    }

    /// <summary>
    /// Finds where the signal rises out of its minimum, relative to the start of the array.
    /// </summary>
    private static int FindEdgeOffset(double[] heightArray, int[] frameRangeArray, double peakUpHeight, double peakDownHeight, double insidePeakDownHeight, double insidePeakUpHeight, double minimumInsideHoldDuration)
    {
        // Find the population minimum.
        int n = heightArray.Length - 1;
        // The last element is taken as the peak and the reference height; callers arrange each
        // slice so that the peak comes last.
        double currentHeight = heightArray[n];
        int p = n;
        double measuredMinimumHeight = heightArray[n];

        // Scans from n-1 down to 0 with a strict comparison, so among equal minima the latest
        // index is kept; if no earlier value is below the peak, p stays at n. A one-element array
        // therefore returns 0.
        for (int i = n; i-- > 0;)
        {
            double otherHeight = heightArray[i];
            if (otherHeight < measuredMinimumHeight)
            {
                measuredMinimumHeight = otherHeight;
                p = i;
            }
        }

        // If the current node is the lowest in the array, fail.
        if (p == n)
            return n;

        // If the whole rise is smaller than the minimum rise there is no clear edge, and the
        // minimum itself is returned.
        double heightRange = currentHeight - measuredMinimumHeight;
        if (heightRange < peakUpHeight)
            return p;

        // Two levels set at fractions of the rise: with fractions 0.3 and 0.7, a minimum of 0 and
        // a peak of 10 give levels 3 and 7.
        double thresholdForStartCrossing = measuredMinimumHeight + heightRange * insidePeakDownHeight;
        double thresholdForEndCrossing = measuredMinimumHeight + heightRange * insidePeakUpHeight;

        // Detect the ending crossing.
        int q = n;
        // Working back from the peak, q ends at the first index of the final stretch whose values
        // stay at or above the upper level; it cannot drop below p+1, because the value at p is
        // under that level.
        for (; q > p; --q)
        {
            if (heightArray[q - 1] < thresholdForEndCrossing)
                break;
        }

        // Detect the starting crossing.
        int r = q;
        // r is the nearest index before q at or below the lower level; reaching p means nothing
        // between the minimum and q dips to that level.
        while (r > p)
        {
            --r;
            if (heightArray[r] <= thresholdForStartCrossing)
                break;
        }

        if (r == p)
            return p;

        // Average rise per frame across the steep part. Frame numbers are used, not array
        // positions, so frames skipped for lack of a sample count in full.
        double runRise = (heightArray[q] - heightArray[r]) / (frameRangeArray[q] - frameRangeArray[r]);
        // Earlier points still count as part of the rise when they climb towards s at no less than
        // this fraction of the main slope.
        double dropTolerance = minimumInsideHoldDuration * runRise;
        int s = r;
        // Walking back from r, s moves to each earlier point from which the climb to the current s
        // is steep enough, so s can jump over small bumps. Example: heights 0,0,1,5,9,10 at frames
        // 0..5, with fractions 0.3 and 0.7 and slope factor 0.3, give p=1, q=4, r=2, a slope of 4
        // per frame and a tolerance of 1.2. From index 1 the climb to r is 1 per frame, so s stays
        // 2.
        for (int i = r - 1; i >= p; --i)
        {
            if ((heightArray[s] - heightArray[i]) / (frameRangeArray[s] - frameRangeArray[i]) >= dropTolerance)
                s = i;
        }

        // Finally s steps back until it lies within the allowed drop above the minimum, or until
        // it reaches p. In the example above, with an allowed drop of 2, index 2 is only 1 above
        // the minimum, so 2 is returned.
        while (heightArray[s] - measuredMinimumHeight > peakDownHeight && s > p)
            --s;

        return s;
    }

    /// <summary>
    /// Copies count items starting at start; the caller must keep start+count within the source.
    /// </summary>
    private static T[] Slice<T>(IReadOnlyList<T> source, int start, int count)
    {
        T[] slice = new T[count];
        for (int i = 0; i < count; i++)
            slice[i] = source[start + i];
        return slice;
    }

    private static double[] Slice(IReadOnlyList<double> source, int start, int count, double scale)
    {
        double[] slice = new double[count];
        for (int i = 0; i < count; i++)
            slice[i] = source[start + i] * scale;
        return slice;
    }

    /// <summary>
    /// Reads backwards: element i of the result is source[start - i], so the array runs from start
    /// down to start-count+1. Callers use this to present the falling side of a peak as a rising
    /// series that ends at the peak.
    /// </summary>
    private static double[] ReverseSlice(IReadOnlyList<double> source, int start, int count, double scale)
    {
        double[] slice = new double[count];
        for (int i = 0; i < count; i++)
            slice[i] = source[start - i] * scale;
        return slice;
    }

    /// <summary>
    /// With scale -1 the reversed, decreasing frame numbers become increasing, so frame differences
    /// in FindEdgeOffset stay positive on reversed slices.
    /// </summary>
    private static int[] ReverseSlice(IReadOnlyList<int> source, int start, int count, int scale)
    {
        int[] slice = new int[count];
        for (int i = 0; i < count; i++)
            slice[i] = source[start - i] * scale;
        return slice;
    }

    /// <summary>
    /// Like TryGetSideBend, but over a window of the recording. On success both ranges and both
    /// indices are shifted by offset.StartFrame; on failure the ranges are FrameRange.Empty and the
    /// indices are 0.
    /// </summary>
    public static bool TryGetSideBendOffset(ExerciseRecord exercise, ref Placement placement, out FrameRange minimumRange, out FrameRange maximumRange, out int minimumIndex, out int maximumIndex, FrameRange offset)
    {
        // Reads only frames from offset.StartFrame up to, not including, offset.EndFrame; the
        // results are then shifted back into the exercise's frame numbering.
        Dictionary<int, Vector32>[] frames = GetFrameLandmarks(exercise, SideBendJointIds, offset.StartFrame, offset.EndFrame);
        // Uses the rate computed from the recording when there is one and falls back to
        // exercise.Weight otherwise; every classifier entry point below uses the same fallback.
        double frameRate = exercise.ComputeRate().HasValue ? exercise.ComputeRate().Value : exercise.Weight;

        FrameRange localMinimumRange, localMaximumRange;
        bool found = TryDetectSideBendExtremes(frames, ref placement, frameRate, out localMinimumRange, out localMaximumRange, out minimumIndex, out maximumIndex);
        if (!found)
        {
            minimumRange = FrameRange.Empty;
            maximumRange = FrameRange.Empty;
            return found;
        }

        minimumIndex = minimumIndex + offset.StartFrame;
        maximumIndex = maximumIndex + offset.StartFrame;
        minimumRange = new FrameRange(localMinimumRange.StartFrame + offset.StartFrame, localMinimumRange.EndFrame + offset.StartFrame, localMinimumRange.FrameRate);
        maximumRange = new FrameRange(localMaximumRange.StartFrame + offset.StartFrame, localMaximumRange.EndFrame + offset.StartFrame, localMaximumRange.FrameRate);
        return found;
    }

    public static bool TryGetSideBend(ExerciseRecord exercise, ref Placement placement, out FrameRange minimumRange, out FrameRange maximumRange, out int minimumIndex, out int maximumIndex)
    {
        Dictionary<int, Vector32>[] frames = GetFrameLandmarks(exercise, SideBendJointIds);
        double frameRate = exercise.ComputeRate().HasValue ? exercise.ComputeRate().Value : exercise.Weight;

        return TryDetectSideBendExtremes(frames, ref placement, frameRate, out minimumRange, out maximumRange, out minimumIndex, out maximumIndex);
    }

    /// <summary>
    /// Computes a signed trunk tilt per frame, finds the most negative and the most positive tilt,
    /// and asks FindBendRanges for the held part of each lean. Succeeds only if the trunk leans
    /// both ways and each hold lasts at least 0.5 s; on any failure both ranges are
    /// FrameRange.Empty and both indices 0. minimumIndex and maximumIndex are positions in the list
    /// of usable frames, not frame numbers.
    /// </summary>
    public static bool TryDetectSideBendExtremes(Dictionary<int, Vector32>[] frames, ref Placement placement, double frameRate, out FrameRange minimumRange, out FrameRange maximumRange, out int minimumIndex, out int maximumIndex)
    {
        var angles = new List<double>();
        var frameIndices = new List<int>();
        int frameIndex = 0;

        foreach (var frame in frames)
        {
            Vector32 spineShoulder;
            // Frames lacking the spine shoulder or either hip are skipped, so angles and
            // frameIndices stay parallel and hold only usable frames.
            if (frame.TryGetValue(20, out spineShoulder))
            {
                Vector32 leftHip, rightHip;
                if (frame.TryGetValue(12, out leftHip) && frame.TryGetValue(16, out rightHip))
                {
                    spineShoulder = placement.Apply(spineShoulder);
                    Vector32 hipCenter = placement.Apply(0.5 * (leftHip + rightHip));
                    // Angle of the hip-centre-to-shoulder line from the vertical Y axis: 0 when
                    // the shoulder is straight above the hip centre, positive when it lies towards
                    // -X and negative towards +X.
                    double angle = Math.Atan2(-(spineShoulder.X - hipCenter.X), spineShoulder.Y - hipCenter.Y);
                    angles.Add(angle);
                    frameIndices.Add(frameIndex);
                }
            }
            frameIndex++;
        }

        if (angles.Count == 0)
        {
            minimumRange = FrameRange.Empty;
            maximumRange = FrameRange.Empty;
            minimumIndex = 0;
            maximumIndex = 0;
            return false;
        }

        // A sentinel one past the last frame, so frameIndices[end + 1] in FindBendRanges stays
        // valid when a range ends at the last usable frame; frameIndices is then one longer than
        // angles.
        frameIndices.Add(frames.Length);

        // Because of the else-if, a sample can become the new minimum or the new maximum but not
        // both; ties keep the earliest index.
        int minIndex = 0;
        int maxIndex = 0;
        double minAngle = angles[0];
        double maxAngle = angles[0];
        for (int i = 1; i < angles.Count; i++)
        {
            double angle = angles[i];
            if (angle < minAngle)
            {
                minAngle = angle;
                minIndex = i;
            }
            else if (angle > maxAngle)
            {
                maxAngle = angle;
                maxIndex = i;
            }
        }

        // A lean in only one direction, or in none, is not a side bend.
        if (minAngle >= 0 || maxAngle <= 0)
        {
            minimumRange = FrameRange.Empty;
            maximumRange = FrameRange.Empty;
            minimumIndex = 0;
            maximumIndex = 0;
            return false;
        }

        // FindBendRanges wants the earlier peak first. sign 1 marks the earlier peak as the
        // negative one and -1 as the positive one, and the out parameters are swapped so each
        // range still lands in the matching output.
        if (minIndex < maxIndex)
            FindBendRanges(out minimumRange, out maximumRange, angles, 1, frameIndices, minIndex, maxIndex, 0.08726646259971647, 0.008726646259971648, 0.3, 0.7, 0.3, frameRate);
        else if (minIndex > maxIndex)
            FindBendRanges(out maximumRange, out minimumRange, angles, -1, frameIndices, maxIndex, minIndex, 0.08726646259971647, 0.008726646259971648, 0.3, 0.7, 0.3, frameRate);
        else
        {
            minimumRange = FrameRange.Empty;
            maximumRange = FrameRange.Empty;
            minimumIndex = 0;
            maximumIndex = 0;
            return false;
        }

        // Ranges are in frame numbers, so at 30 frames per second each hold must span at least 15
        // frames.
        if (!IsLongEnough(ref minimumRange, frameRate, 0.5) || !IsLongEnough(ref maximumRange, frameRate, 0.5))
        {
            minimumRange = FrameRange.Empty;
            maximumRange = FrameRange.Empty;
            minimumIndex = 0;
            maximumIndex = 0;
            return false;
        }

        minimumIndex = minIndex;
        maximumIndex = maxIndex;
        return true;
    }

    /// <summary>
    /// Range length in seconds; the subtraction is done in integers before the division by the
    /// double rate.
    /// </summary>
    private static bool IsLongEnough(ref FrameRange range, double frameRate, double minimumSeconds)
    {
        return (range.EndFrame - range.StartFrame) / frameRate >= minimumSeconds;
    }

    /// <summary>
    /// Finds where each of two opposite peaks begins and ends, for a signal that crosses zero
    /// between them. Each edge is found by walking from the peak to the nearest zero crossing and
    /// passing the slice between them to FindEdgeOffset, arranged so that the peak comes last and
    /// is the highest value. Indices are positions in angles; the ranges are converted to frame
    /// numbers, with the end taken from the next usable frame, so they are end-exclusive.
    /// </summary>
    private static void FindBendRanges(out FrameRange firstRange, out FrameRange secondRange, List<double> angles, double sign, List<int> frameIndices, int firstPeak, int secondPeak, double minimumRise, double maximumDrop, double startFraction, double endFraction, double slopeFactor, double frameRate)
    {
        int firstStart = firstPeak;
        // Walks back while the angle is still on the first peak's side, stopping at the last
        // sample before the crossing or at index 0.
        while (!(sign * angles[firstStart] >= 0) && firstStart != 0)
            firstStart--;
        // Scaling by -sign turns the first peak into a maximum; the returned offset moves
        // firstStart forward from the crossing to where the lean begins to rise.
        firstStart += FindEdgeOffset(
            Slice(angles, firstStart, firstPeak + 1 - firstStart, -sign),
            Slice<int>(frameIndices, firstStart, firstPeak + 1 - firstStart),
            minimumRise, maximumDrop, startFraction, endFraction, slopeFactor);

        // Walks forward to the first sample back on the other side of zero, but never past the
        // second peak.
        int firstEnd = firstPeak;
        for (; firstEnd < secondPeak; firstEnd++)
        {
            if (sign * angles[firstEnd] >= 0)
                break;
        }
        // The reversed slice runs from firstEnd back to the peak, so the offset found is counted
        // back from firstEnd.
        firstEnd -= FindEdgeOffset(
            ReverseSlice(angles, firstEnd, firstEnd + 1 - firstPeak, -sign),
            ReverseSlice(frameIndices, firstEnd, firstEnd + 1 - firstPeak, -1),
            minimumRise, maximumDrop, startFraction, endFraction, slopeFactor);

        // Mirrors the first-start search from the second peak, bounded by the first peak; the
        // second peak already points the way sign does, so its slice is scaled by sign.
        int secondStart = secondPeak;
        for (; secondStart > firstPeak; secondStart--)
        {
            if (sign * angles[secondStart] <= 0)
                break;
        }
        secondStart += FindEdgeOffset(
            Slice(angles, secondStart, secondPeak + 1 - secondStart, sign),
            Slice<int>(frameIndices, secondStart, secondPeak + 1 - secondStart),
            minimumRise, maximumDrop, startFraction, endFraction, slopeFactor);

        int secondEnd = secondPeak;
        // Walks forward past the second peak while the sign holds, stopping at the last sample.
        while (!(sign * angles[secondEnd] <= 0) && secondEnd + 1 < angles.Count)
            secondEnd++;
        secondEnd -= FindEdgeOffset(
            ReverseSlice(angles, secondEnd, secondEnd + 1 - secondPeak, sign),
            ReverseSlice(frameIndices, secondEnd, secondEnd + 1 - secondPeak, -1),
            minimumRise, maximumDrop, startFraction, endFraction, slopeFactor);

        // end + 1 uses the next usable frame's number, or the sentinel added by the caller, as the
        // exclusive end.
        secondRange = new FrameRange(frameIndices[secondStart], frameIndices[secondEnd + 1], frameRate);
        firstRange = new FrameRange(frameIndices[firstStart], frameIndices[firstEnd + 1], frameRate);
    }

    /// <summary>
    /// True when none of the exercise's failure reasons is in BalanceBlockingReasons; an exercise
    /// with no reasons passes.
    /// </summary>
    public static bool HasNoBalanceBlockers(ExerciseRecord exercise)
    {
        foreach (var reason in exercise.GetFailureReasons())
        {
            if (BalanceBlockingReasons.Contains(reason))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Classifies a window of the recording and shifts the found range by offset.StartFrame. The
    /// shift is also applied when the series returned Unknown with FrameRange.Empty, so the range
    /// only has meaning when the returned id is not Unknown.
    /// </summary>
    public static ExerciseId ClassifyBalanceLeg(ExerciseRecord exercise, ref Placement placement, out FrameRange range, FrameRange offset)
    {
        if (!HasNoBalanceBlockers(exercise))
        {
            range = FrameRange.Empty;
            return ExerciseId.Unknown;
        }

        Dictionary<int, Vector32>[] frames = GetFrameLandmarks(exercise, BalanceJointIds, offset.StartFrame, offset.EndFrame);
        double frameRate = exercise.ComputeRate().HasValue ? exercise.ComputeRate().Value : exercise.Weight;

        FrameRange localRange;
        ExerciseId leg = ClassifyBalanceSeries(frames, ref placement, frameRate, out localRange, true);
        range = new FrameRange(localRange.StartFrame + offset.StartFrame, localRange.EndFrame + offset.StartFrame, localRange.FrameRate);
        return leg;
    }

    public static ExerciseId ClassifyBalance(ExerciseRecord exercise, ref Placement placement, out FrameRange range)
    {
        if (!HasNoBalanceBlockers(exercise))
        {
            range = FrameRange.Empty;
            return ExerciseId.Unknown;
        }

        Dictionary<int, Vector32>[] frames = GetFrameLandmarks(exercise, BalanceJointIds);
        double frameRate = exercise.ComputeRate().HasValue ? exercise.ComputeRate().Value : exercise.Weight;

        return ClassifyBalanceSeries(frames, ref placement, frameRate, out range, true);
    }

    /// <summary>
    /// The same classification without edge refinement, for callers that already hold the frames.
    /// </summary>
    public static ExerciseId ClassifyBalanceWindow(Dictionary<int, Vector32>[] frames, ref Placement placement, double frameRate, out FrameRange range)
    {
        return ClassifyBalanceSeries(frames, ref placement, frameRate, out range, false);
    }

    /// <summary>
    /// Labels each frame Left, Right, Both or None with ClassifyFrame, keeps the longest run on one
    /// leg, optionally trims its ramps and checks its length. Returns BalanceLeftLeg or
    /// BalanceRightLeg with an end-exclusive frame range, or Unknown with FrameRange.Empty when no
    /// run exists or the run is shorter than 1.5 s.
    /// </summary>
    public static ExerciseId ClassifyBalanceSeries(Dictionary<int, Vector32>[] frames, ref Placement placement, double frameRate, out FrameRange range, bool refine)
    {
        var values = new double[frames.Length];
        var sides = new SideKind[frames.Length];
        for (int i = 0; i < frames.Length; i++)
        {
            double value;
            SideKind side = ClassifyFrame(frames[i], ref placement, out value);
            sides[i] = side;
            values[i] = value;
        }

        // Find the longest run of frames standing on one leg.
        int bestStart = -1;
        // bestStart..bestEnd is the longest one-leg run so far, end-exclusive; both start at -1,
        // so any run of one frame beats the empty start.
        int bestEnd = -1;
        int runStart = -1;
        SideKind runSide = SideKind.None;
        for (int i = 0; i < sides.Length; i++)
        {
            SideKind side = sides[i];
            if (side == SideKind.Left || side == SideKind.Right)
            {
                // A change straight from Left to Right closes the old run at i and opens a new
                // one; repeating the same side only extends the current run.
                if (side != runSide)
                {
                    // The strict comparison keeps the earlier run on a tie. Example: sides None,
                    // L, L, L, R, R, None give runs 1..4 and 4..6, so 1..4 is kept.
                    if (runStart != -1 && i - runStart > bestEnd - bestStart)
                    {
                        bestStart = runStart;
                        bestEnd = i;
                    }
                    runStart = i;
                    runSide = side;
                }
            }
            else if (runStart != -1)
            {
                if (i - runStart > bestEnd - bestStart)
                {
                    bestStart = runStart;
                    bestEnd = i;
                }
                runStart = -1;
                runSide = SideKind.None;
            }
        }

        // A run still open at the end is closed at sides.Length.
        if (runStart != -1 && sides.Length - runStart > bestEnd - bestStart)
        {
            bestStart = runStart;
            bestEnd = sides.Length;
        }

        if (bestStart == -1)
        {
            range = FrameRange.Empty;
            return ExerciseId.Unknown;
        }

        // The side of the run's first frame names the leg; every frame in a run has the same side.
        ExerciseId leg = sides[bestStart] == SideKind.Right ? ExerciseId.BalanceRightLeg : ExerciseId.BalanceLeftLeg;

        if (refine)
        {
            // Finds the last frame in the run whose stance score is larger than 0.3 in size.
            int outlier = -1;
            for (int i = bestStart; i < bestEnd; i++)
            {
                if (Math.Abs(values[i]) > 0.30000000000000004)
                    outlier = i;
            }

            if (outlier != -1)
            {
                // The frame before the run serves as a baseline, or the first frame when the run
                // starts at 0.
                int before = bestStart > 0 ? bestStart - 1 : bestStart;
                if (before != outlier)
                {
                    // Half the average per-frame change in score from the baseline to that frame.
                    // The start then advances while each next frame's score size is larger by at
                    // least this much, trimming the ramp into the stance. Example: baseline 0.1
                    // and outlier 0.5 four frames later give a step of 0.05.
                    double step = 0.5 * Math.Abs(values[outlier] - values[before]) / (outlier - before);
                    double current = Math.Abs(values[bestStart]);
                    for (int i = bestStart + 1; i < bestEnd; i++)
                    {
                        double next = Math.Abs(values[i]);
                        if (!(next >= current + step))
                            break;
                        bestStart = i;
                        current = next;
                    }
                }
            }

            // The end can only be trimmed when a frame follows the run, because values[bestEnd] is
            // read as the baseline.
            if (bestEnd < values.Length)
            {
                outlier = -1;
                // Counting down means the kept index is the earliest frame after bestStart whose
                // score is larger than 0.3 in size.
                for (int i = bestEnd - 1; i > bestStart; i--)
                {
                    if (Math.Abs(values[i]) > 0.30000000000000004)
                        outlier = i;
                }

                if (outlier != -1)
                {
                    int after = bestEnd;
                    // Mirrors the start trimming: bestEnd moves back while scores keep growing by
                    // at least the step when read backwards.
                    double step = 0.5 * Math.Abs(values[outlier] - values[after]) / (after - outlier);
                    double current = Math.Abs(values[bestEnd]);
                    for (int i = bestEnd - 1; i > bestStart; i--)
                    {
                        double next = Math.Abs(values[i]);
                        if (!(next >= current + step))
                            break;
                        bestEnd = i;
                        current = next;
                    }
                }
            }
        }

        // At 30 frames per second the run must span at least 45 frames.
        if ((bestEnd - bestStart) / frameRate < 1.5)
        {
            range = FrameRange.Empty;
            return ExerciseId.Unknown;
        }

        // Caps the range at floor(5 × rate) + 1 frames, e.g. 151 frames at 30 per second; the
        // length check above uses the uncapped run.
        int maximumEnd = bestStart + (int)Math.Floor(5 * frameRate) + 1;
        if (bestEnd > maximumEnd)
            bestEnd = maximumEnd;

        range = new FrameRange(bestStart, bestEnd, frameRate);
        return leg;
    }

    /// <summary>
    /// Same test as HasNoBalanceBlockers, but against SquatBlockingReasons.
    /// </summary>
    public static bool HasNoSquatBlockers(ExerciseRecord exercise)
    {
        foreach (var reason in exercise.GetFailureReasons())
        {
            if (SquatBlockingReasons.Contains(reason))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Windowed variant of ClassifySquat; as in ClassifyBalanceLeg, the range is shifted by
    /// offset.StartFrame even when the result is Unknown.
    /// </summary>
    public static ExerciseId ClassifySquatLeg(ExerciseRecord exercise, ref Placement placement, out FrameRange range, FrameRange offset)
    {
        if (!HasNoSquatBlockers(exercise))
        {
            range = FrameRange.Empty;
            return ExerciseId.Unknown;
        }

        Dictionary<int, Vector32>[] frames = GetFrameLandmarks(exercise, SquatJointIds, offset.StartFrame, offset.EndFrame);
        double frameRate = exercise.ComputeRate().HasValue ? exercise.ComputeRate().Value : exercise.Weight;

        FrameRange localRange;
        ExerciseId squat = ClassifySquatSeries(frames, ref placement, frameRate, out localRange);
        range = new FrameRange(localRange.StartFrame + offset.StartFrame, localRange.EndFrame + offset.StartFrame, localRange.FrameRate);
        return squat;
    }

    public static ExerciseId ClassifySquat(ExerciseRecord exercise, ref Placement placement, out FrameRange range)
    {
        if (!HasNoSquatBlockers(exercise))
        {
            range = FrameRange.Empty;
            return ExerciseId.Unknown;
        }

        Dictionary<int, Vector32>[] frames = GetFrameLandmarks(exercise, SquatJointIds);
        double frameRate = exercise.ComputeRate().HasValue ? exercise.ComputeRate().Value : exercise.Weight;

        return ClassifySquatSeries(frames, ref placement, frameRate, out range);
    }

    /// <summary>
    /// Runs two independent detectors, one on the knee-bend value and one on the hip depth, both
    /// using the per-frame stance sides. The result is SquatLeft, SquatRight or Squat with an
    /// end-exclusive frame range. It is Unknown with FrameRange.Empty when neither detector finds a
    /// bend, when they disagree on the kind, or when the range is shorter than 0.9 s.
    /// </summary>
    public static ExerciseId ClassifySquatSeries(Dictionary<int, Vector32>[] frames, ref Placement placement, double frameRate, out FrameRange range)
    {
        SideKind[] sides = ClassifyFrames(frames, ref placement);

        int kneeStart, kneeEnd;
        ExerciseId kneeSquat;
        bool kneeFound = DetectKneeBend(frames, sides, frameRate, out kneeStart, out kneeEnd, out kneeSquat);

        int hipStart, hipEnd;
        ExerciseId hipSquat;
        bool hipFound = DetectHipDrop(frames, sides, ref placement, frameRate, out hipStart, out hipEnd, out hipSquat);

        int start, end;
        ExerciseId squat;
        if (kneeFound)
        {
            if (!hipFound)
            {
                start = kneeStart;
                end = kneeEnd;
                squat = kneeSquat;
            }
            else
            {
                // Both detectors found a squat but of different kinds, e.g. the knee says
                // SquatLeft and the hip says Squat; that is treated as unclassifiable.
                if (kneeSquat != hipSquat)
                {
                    range = FrameRange.Empty;
                    return ExerciseId.Unknown;
                }
                // Agreeing detectors give the union of their spans, e.g. knee 20..50 and hip
                // 25..60 give 20..60.
                start = Math.Min(kneeStart, hipStart);
                end = Math.Max(kneeEnd, hipEnd);
                squat = kneeSquat;
            }
        }
        else if (hipFound)
        {
            start = hipStart;
            end = hipEnd;
            squat = hipSquat;
        }
        else
        {
            range = FrameRange.Empty;
            return ExerciseId.Unknown;
        }

        // At 30 frames per second the squat must span at least 27 frames.
        if ((end - start) / frameRate < 0.9)
        {
            range = FrameRange.Empty;
            return ExerciseId.Unknown;
        }

        range = new FrameRange(start, end, frameRate);
        return squat;
    }

    /// <summary>
    /// Thresholds are relative to the smallest value in the recording, so they follow the standing
    /// level. Example: a minimum of 0.15 gives a detection level of 0.25 and a refinement level of
    /// 0.35, and at 30 frames per second a slope cap of 0.003 per frame.
    /// </summary>
    private static bool DetectKneeBend(Dictionary<int, Vector32>[] frames, SideKind[] sides, double frameRate, out int start, out int end, out ExerciseId squat)
    {
        double[] values = ComputeBendValues(frames, sides);
        double threshold = values.Min() + 0.1;
        double highThreshold = threshold + 0.1;
        double maximumSlope = 0.09 / frameRate;

        return DetectPhase(values, sides, threshold, highThreshold, 0.4, 0.7, maximumSlope, out start, out end, out squat);
    }

    /// <summary>
    /// The same scheme on hip depth with half the offsets: minimum + 0.05 to detect, a further 0.05
    /// to refine, a slope cap of 0.06 per second expressed per frame, and 0.2 instead of 0.4 for
    /// the lower edge level.
    /// </summary>
    private static bool DetectHipDrop(Dictionary<int, Vector32>[] frames, SideKind[] sides, ref Placement placement, double frameRate, out int start, out int end, out ExerciseId squat)
    {
        double[] values = ComputeHipDepths(frames, ref placement);
        double threshold = values.Min() + 0.05;
        double highThreshold = threshold + 0.05;
        double maximumSlope = 0.06 / frameRate;

        return DetectPhase(values, sides, threshold, highThreshold, 0.2, 0.7, maximumSlope, out start, out end, out squat);
    }

    /// <summary>
    /// Finds the run above threshold with the highest peak, names its side from the majority of
    /// stances, and refines its edges only when the peak clears highThreshold. Without refinement
    /// the run itself, end-exclusive, is returned.
    /// </summary>
    private static bool DetectPhase(double[] values, SideKind[] sides, double threshold, double highThreshold, double startFraction, double endFraction, double maximumSlope, out int start, out int end, out ExerciseId squat)
    {
        if (!FindLargestPeak(values, threshold, out start, out end))
        {
            start = -1;
            end = -1;
            squat = ExerciseId.Unknown;
            return false;
        }

        SideKind kind;
        DetermineSide(sides, start, end, out kind, out squat);

        double peak = MaxInRange(values, start, end);
        if (peak > highThreshold)
        {
            // Edge levels sit at fractions of the height above threshold: threshold 0.25, peak
            // 0.65 and fractions 0.4 and 0.7 give levels 0.41 and 0.53.
            double lowerLevel = threshold + startFraction * (peak - threshold);
            double upperLevel = threshold + endFraction * (peak - threshold);
            RefinePhaseEdges(sides, kind, values, lowerLevel, upperLevel, maximumSlope, start, end, out start, out end);
        }
        return true;
    }

    /// <summary>
    /// The same per-frame labelling as ClassifyBalanceSeries, without keeping the stance scores.
    /// </summary>
    private static SideKind[] ClassifyFrames(Dictionary<int, Vector32>[] frames, ref Placement placement)
    {
        var sides = new SideKind[frames.Length];
        for (int i = 0; i < frames.Length; i++)
        {
            double value;
            sides[i] = ClassifyFrame(frames[i], ref placement, out value);
        }
        return sides;
    }

    /// <summary>
    /// A frame whose value cannot be computed repeats the last good value, or 0 before the first
    /// good frame, so the series has no gaps.
    /// </summary>
    private static double[] ComputeBendValues(Dictionary<int, Vector32>[] frames, SideKind[] sides)
    {
        var values = new double[frames.Length];
        double lastValue = 0;
        for (int i = 0; i < frames.Length; i++)
        {
            double value = 0;
            if (!TryComputeFrameValue(frames[i], sides[i], ref value))
                value = lastValue;
            else
                lastValue = value;
            values[i] = value;
        }
        return values;
    }

    /// <summary>
    /// Hip centre height after placement, negated so that lowering the hips makes the value larger
    /// and the squat shows as a peak. Missing frames repeat the last height, or 0 before the first.
    /// </summary>
    private static double[] ComputeHipDepths(Dictionary<int, Vector32>[] frames, ref Placement placement)
    {
        var depths = new double[frames.Length];
        double lastHeight = 0;
        for (int i = 0; i < frames.Length; i++)
        {
            Dictionary<int, Vector32> frame = frames[i];
            double height;
            Vector32 leftHip, rightHip;
            if (frame.TryGetValue(12, out leftHip) && frame.TryGetValue(16, out rightHip))
            {
                height = placement.Apply(0.5 * (leftHip + rightHip)).Y;
                lastHeight = height;
            }
            else
            {
                height = lastHeight;
            }
            depths[i] = -height;
        }
        return depths;
    }

    /// <summary>
    /// end is exclusive and start must be a valid index, so the range must hold at least one value.
    /// </summary>
    private static double MaxInRange(double[] values, int start, int end)
    {
        double max = values[start];
        for (int i = start + 1; i < end; i++)
        {
            if (values[i] > max)
                max = values[i];
        }
        return max;
    }

    /// <summary>
    /// A side wins when it covers at least half the run, halved in integers; Right is tested first,
    /// so an even split goes to Right. Example: a 10-frame run with 5 Right and 5 Left frames gives
    /// SquatRight; with 4 and 4 it gives Squat.
    /// </summary>
    private static void DetermineSide(SideKind[] sides, int start, int end, out SideKind kind, out ExerciseId squat)
    {
        int rightCount = 0;
        int leftCount = 0;
        int half = (end - start) / 2;
        for (int i = start; i < end; i++)
        {
            SideKind side = sides[i];
            if (side == SideKind.Left)
                leftCount++;
            else if (side == SideKind.Right)
                rightCount++;
        }

        if (rightCount >= half)
        {
            kind = SideKind.Right;
            squat = ExerciseId.SquatRight;
            return;
        }
        if (leftCount >= half)
        {
            kind = SideKind.Left;
            squat = ExerciseId.SquatLeft;
            return;
        }
        kind = SideKind.Both;
        squat = ExerciseId.Squat;
    }

    /// <summary>
    /// Finds runs strictly above threshold and keeps the one with the highest peak, end-exclusive;
    /// on equal peaks the earlier run stays. The start == -1 test makes the first run count even if
    /// its peak does not exceed 0, the starting bestPeak.
    /// </summary>
    private static bool FindLargestPeak(double[] values, double threshold, out int start, out int end)
    {
        start = -1;
        end = -1;
        int runStart = -1;
        double bestPeak = 0;
        double runPeak = 0;
        for (int i = 0; i < values.Length; i++)
        {
            double value = values[i];
            if (value > threshold)
            {
                if (runStart == -1)
                {
                    runStart = i;
                    runPeak = value;
                }
                else if (value > runPeak)
                {
                    runPeak = value;
                }
            }
            else if (runStart != -1)
            {
                if (runPeak > bestPeak || start == -1)
                {
                    start = runStart;
                    end = i;
                    bestPeak = runPeak;
                }
                runStart = -1;
            }
        }

        // A run that reaches the end of the series is closed at values.Length.
        if (runStart != -1)
        {
            if (runPeak > bestPeak || start == -1)
            {
                start = runStart;
                end = values.Length;
                bestPeak = runPeak;
            }
        }

        return start != -1;
    }

    /// <summary>
    /// Moves each end of the detected run outwards to where the movement really starts and stops.
    /// The rise edge runs from the last low point to the first crossing of upperLevel. From there
    /// ExtendStartBack walks back while values keep falling by at least a fifth of the edge's
    /// average slope, capped at maximumSlope. The end is treated the same way on the falling edge.
    /// </summary>
    private static void RefinePhaseEdges(SideKind[] sides, SideKind kind, double[] values, double lowerLevel, double upperLevel, double maximumSlope, int start, int end, out int refinedStart, out int refinedEnd)
    {
        int edgeStart, edgeEnd;
        FindRiseEdge(values, lowerLevel, upperLevel, start, end, out edgeStart, out edgeEnd);
        if (edgeStart < start)
            start = edgeStart;

        if (edgeEnd > edgeStart)
        {
            // Example: a rise from 0.2 at frame 10 to 0.6 at frame 14 is 0.1 per frame, giving
            // 0.02 before the cap.
            double slope = 0.2 * (values[edgeEnd] - values[edgeStart]) / (edgeEnd - edgeStart);
            if (slope > maximumSlope)
                slope = maximumSlope;
            // When a rise edge is found, start is replaced by the walk-back result, which may lie
            // later than the previous start if the walk stops early.
            start = ExtendStartBack(values, sides, kind, edgeStart, slope);
        }
        refinedStart = start;

        // The fall edge is searched from the refined start, so a start moved earlier widens the
        // search.
        FindFallEdge(values, lowerLevel, upperLevel, start, end, out edgeStart, out edgeEnd);
        if (edgeEnd > edgeStart)
        {
            double slope = 0.2 * (values[edgeStart] - values[edgeEnd]) / (edgeEnd - edgeStart);
            if (slope > maximumSlope)
                slope = maximumSlope;
            end = ExtendEndForward(values, sides, kind, edgeEnd, slope);
        }
        else
        {
            // Without a clear fall edge the end is the frame after edgeEnd, which keeps the range
            // end-exclusive.
            end = edgeEnd + 1;
        }
        refinedEnd = end;
    }

    /// <summary>
    /// Returns edgeStart as the last point below lowerLevel and edgeEnd as the first point above
    /// upperLevel around start, choosing the search by where values[start] lies. If no crossing is
    /// found, both outputs are the same index, which RefinePhaseEdges treats as no edge.
    /// </summary>
    private static void FindRiseEdge(double[] values, double lowerLevel, double upperLevel, int start, int end, out int edgeStart, out int edgeEnd)
    {
        int i = start;
        int below, above;
        // Start is low: scan forward to end, remembering the latest low point, until a value
        // clears upperLevel.
        if (values[i] < lowerLevel)
        {
            below = i;
            for (above = i + 1; above < end; above++)
            {
                double value = values[above];
                if (value < lowerLevel)
                {
                    below = above;
                }
                else if (value > upperLevel)
                {
                    edgeStart = below;
                    edgeEnd = above;
                    return;
                }
            }
            edgeStart = below;
            edgeEnd = below;
        }
        else if (values[i] <= upperLevel)
        {
            // Start is between the levels: look back for a low point, stopping at index 0 even if
            // it is not low, then look forward for a high one.
            if (i > 0)
            {
                for (below = i - 1; below > 0; below--)
                {
                    if (values[below] < lowerLevel)
                        break;
                }
            }
            else
            {
                below = i;
            }

            for (above = i + 1; above < end; above++)
            {
                if (values[above] > upperLevel)
                {
                    edgeStart = below;
                    edgeEnd = above;
                    return;
                }
            }
            edgeStart = below;
            edgeEnd = below;
        }
        else
        {
            // Start is already high: scan back, moving above to each earlier high point, until a
            // low point is met; if there is none, the edge starts at 0.
            above = i;
            for (below = i - 1; below >= 0; below--)
            {
                double value = values[below];
                if (value > upperLevel)
                {
                    above = below;
                }
                else if (value < lowerLevel)
                {
                    edgeStart = below;
                    edgeEnd = above;
                    return;
                }
            }
            edgeStart = 0;
            edgeEnd = above;
        }
    }

    /// <summary>
    /// Mirror of FindRiseEdge around end - 1: edgeStart is the last point above upperLevel and
    /// edgeEnd the first point below lowerLevel after it. The searches may run past end to the end
    /// of the series, and a missing crossing is reported as equal indices.
    /// </summary>
    private static void FindFallEdge(double[] values, double lowerLevel, double upperLevel, int start, int end, out int edgeStart, out int edgeEnd)
    {
        int i = end - 1;
        int above, below;
        if (values[i] < lowerLevel)
        {
            above = i;
            below = i;
            // The index is decremented before it is read, so indices end-2 down to start are
            // checked.
            while (above-- > start)
            {
                double value = values[above];
                if (value < lowerLevel)
                {
                    below = above;
                }
                else if (value > upperLevel)
                {
                    edgeStart = above;
                    edgeEnd = below;
                    return;
                }
            }
            edgeStart = below;
            edgeEnd = below;
        }
        else if (values[i] <= upperLevel)
        {
            for (below = i + 1; below < values.Length; below++)
            {
                if (values[below] < lowerLevel)
                    break;
            }
            // No low point after the run, so the last index serves as the edge end.
            if (below == values.Length)
                below = values.Length - 1;

            above = i;
            while (above-- > start)
            {
                if (values[above] > upperLevel)
                {
                    edgeStart = above;
                    edgeEnd = below;
                    return;
                }
            }
            edgeStart = below;
            edgeEnd = below;
        }
        else
        {
            // The end is still high: scan forward past the run for the last high point before a
            // low one; if there is none, the edge ends at the last index.
            above = i;
            for (below = i + 1; below < values.Length; below++)
            {
                double value = values[below];
                if (value > upperLevel)
                {
                    above = below;
                }
                else if (value < lowerLevel)
                {
                    edgeStart = above;
                    edgeEnd = below;
                    return;
                }
            }
            edgeStart = above;
            edgeEnd = values.Length - 1;
        }
    }

    /// <summary>
    /// Walks back from from while frames keep the same stance kind and the value keeps falling. A
    /// step that falls by less than slope is not an immediate stop: the walk looks further back for
    /// a point at least slope per frame below values[i + 1] and, if one exists before the stance
    /// changes, jumps there and continues. Returns the first frame of another kind, the frame where
    /// the fall stalls, or 0.
    /// </summary>
    private static int ExtendStartBack(double[] values, SideKind[] sides, SideKind kind, int from, double slope)
    {
        int result = 0;
        int i = from;
        while (i-- > 0)
        {
            if (sides[i] != kind)
            {
                result = i;
                break;
            }

            // Example with slope 0.01: values 0.30, 0.345, 0.35 at frames 5, 6, 7 and from = 7.
            // Frame 6 falls only 0.005, but frame 5 lies 0.05 below frame 7, more than 2 × 0.01,
            // so the walk jumps to 5 and continues from 4.
            if (values[i] > values[i + 1] - slope)
            {
                int next = i;
                int j = i;
                while (j-- > 0)
                {
                    if (sides[j] != kind)
                        break;
                    if (values[j] <= values[i + 1] - slope * (i + 1 - j))
                    {
                        next = j;
                        break;
                    }
                }

                // No earlier point fell far enough, so the stall frame becomes the start.
                if (i == next)
                {
                    result = i;
                    break;
                }
                i = next;
            }
        }
        return result;
    }

    /// <summary>
    /// Forward mirror of ExtendStartBack that returns an end-exclusive index: one past the frame
    /// where the stance changes or the fall stalls, or values.Length.
    /// </summary>
    private static int ExtendEndForward(double[] values, SideKind[] sides, SideKind kind, int from, double slope)
    {
        // Each step compares with values[i - 1], so a start at 0 is moved to 1.
        if (from == 0)
            from = 1;

        // The last index is never tested itself; leaving the loop returns values.Length.
        for (int i = from; i < values.Length - 1; i++)
        {
            if (sides[i] != kind)
                return i + 1;

            // From frame i, look ahead for the first same-kind point at least slope per frame
            // below values[i - 1]; if one is found the walk continues from there, otherwise the
            // range ends just after i.
            if (values[i] > values[i - 1] - slope)
            {
                int next = i;
                for (int j = i + 1; j < values.Length; j++)
                {
                    if (sides[j] != kind)
                        break;
                    if (values[j] <= values[i - 1] - slope * (j - i + 1))
                    {
                        next = j;
                        break;
                    }
                }

                if (i == next)
                    return i + 1;
                i = next;
            }
        }
        return values.Length;
    }

    /// <summary>
    /// Computes a leg-bend value for one side from the hip, knee, ankle and the other hip. Returns
    /// false for implausible or degenerate geometry; a single-side failure leaves value as it was,
    /// while Both sets it to 0. The value is the cosine between the thigh and the normal of the
    /// plane through the leg line and the hip axis: about 0 for a straight leg, rising towards 1 as
    /// the thigh points out of that plane on the side fixed by sign.
    /// </summary>
    public static bool TryComputeFrameValue(Dictionary<int, Vector32> joints, SideKind side, ref double value)
    {
        double sign = 1;
        Vector32 ankle, knee, hip, otherHip;
        switch (side)
        {
            // Both legs must be readable; the smaller value, from the less bent leg, is used.
            case SideKind.Both:
                double rightValue = 0;
                if (!TryComputeFrameValue(joints, SideKind.Right, ref rightValue))
                {
                    value = 0;
                    return false;
                }
                double leftValue = 0;
                if (!TryComputeFrameValue(joints, SideKind.Left, ref leftValue))
                {
                    value = 0;
                    return false;
                }
                value = Math.Min(rightValue, leftValue);
                return true;

            case SideKind.Right:
                if (!(joints.TryGetValue(18, out ankle) && joints.TryGetValue(17, out knee) && joints.TryGetValue(16, out hip) && joints.TryGetValue(12, out otherHip)))
                    return false;
                break;

            // The left leg flips the normal with sign -1 so that both legs bend in the same
            // direction of value.
            case SideKind.Left:
                if (!joints.TryGetValue(14, out ankle) || !joints.TryGetValue(13, out knee) || !joints.TryGetValue(12, out hip) || !joints.TryGetValue(16, out otherHip))
                    return false;
                sign = -1;
                break;

            default:
                return false;
        }

        // The vectors are used as read, with no placement applied; only their lengths and the
        // angles between them enter the value.
        Vector32 hipAxis = otherHip - hip;
        Vector32 leg = ankle - hip;
        Vector32 thigh = knee - hip;
        Vector32 shin = ankle - knee;

        double hipAxisSquared = hipAxis.LengthSquared();
        double legSquared = leg.LengthSquared();
        double thighSquared = thigh.LengthSquared();
        double shinSquared = shin.LengthSquared();

        // Proportion checks against the thigh, in squared lengths: leg at most 4 × thigh, shin
        // between 0.5 and 2 × thigh, hip width between 0.1 and 4 × thigh. Any zero length also
        // fails.
        if (hipAxisSquared == 0 || legSquared == 0 || thighSquared == 0 || shinSquared == 0 ||
            legSquared > 16 * thighSquared || shinSquared < 0.25 * thighSquared || shinSquared > 4 * thighSquared ||
            hipAxisSquared < 0.01 * thighSquared || hipAxisSquared > 16 * thighSquared)
            return false;

        // An ankle nearer to the hip than the knee counts as a full bend, value 1.
        if (legSquared < thighSquared)
        {
            value = 1;
            return true;
        }

        Vector32 normal = sign * Vector32.Cross(leg, hipAxis);
        double normalSquared = normal.LengthSquared();
        // The ratio is the squared sine of the angle between the leg and the hip axis, so legs
        // within 45° of the hip axis are rejected.
        if (normalSquared / (legSquared * hipAxisSquared) < 0.5)
            return false;

        value = Vector32.Dot(thigh, normal) / Math.Sqrt(thighSquared * normalSquared);
        return true;
    }

    /// <summary>
    /// Needs both hips and both ankles; if any is missing the result is None with value 0.
    /// </summary>
    public static SideKind ClassifyFrame(Dictionary<int, Vector32> joints, ref Placement placement, out double value)
    {
        Vector32 leftAnkle, rightAnkle, leftHip, rightHip;
        if (!joints.TryGetValue(14, out leftAnkle) || !joints.TryGetValue(18, out rightAnkle) || !joints.TryGetValue(12, out leftHip) || !joints.TryGetValue(16, out rightHip))
        {
            value = 0;
            return SideKind.None;
        }

        return ClassifyPose(placement.Apply(leftHip), placement.Apply(rightHip), placement.Apply(leftAnkle), placement.Apply(rightAnkle), out value);
    }

    /// <summary>
    /// Scores the stance from hips and ankles after placement. The hip axis is flattened onto the
    /// horizontal plane, each leg is projected onto the plane perpendicular to that axis, and the
    /// score is the signed sine of the angle between the two projected legs, between -1 and 1.
    /// Scores beyond ±0.2 name a side; anything else is Both.
    /// </summary>
    public static SideKind ClassifyPose(Vector32 leftHip, Vector32 rightHip, Vector32 leftAnkle, Vector32 rightAnkle, out double value)
    {
        Vector32 hipAxis = rightHip - leftHip;
        Vector32 flatAxis = hipAxis;
        flatAxis.Y = 0;
        // A hip axis tilted more than 45° from horizontal gives None with value 0.
        if (flatAxis.LengthSquared() < 0.5 * hipAxis.LengthSquared())
        {
            value = 0;
            return SideKind.None;
        }

        Vector32 axis = Vector32.Normalize(flatAxis);
        Vector32 leftLeg = leftAnkle - leftHip;
        Vector32 leftOffset = leftLeg - axis * axis.Dot(leftLeg);
        Vector32 rightLeg = rightAnkle - rightHip;
        Vector32 rightOffset = rightLeg - axis * axis.Dot(rightLeg);

        // A projected leg of zero length makes this a division by zero; the resulting NaN fails
        // both tests below and gives Both.
        double score = Vector32.Cross(leftOffset, rightOffset).Dot(axis) / (leftOffset.Length() * rightOffset.Length());
        value = score;

        if (score > 0.2)
            return SideKind.Left;
        if (score < -0.2)
            return SideKind.Right;
        return SideKind.Both;
    }

    /// <summary>
    /// Reads every set of the recording, using GetSetCount as the frame count.
    /// </summary>
    public static Dictionary<int, Vector32>[] GetFrameLandmarks(ExerciseRecord exercise, IEnumerable<int> jointIds)
    {
        return GetFrameLandmarks(exercise, jointIds, 0, exercise.GetSetCount());
    }

    /// <summary>
    /// frames[k] holds set start + k, so indices in the result are relative to start; end is
    /// exclusive.
    /// </summary>
    private static Dictionary<int, Vector32>[] GetFrameLandmarks(ExerciseRecord exercise, IEnumerable<int> jointIds, int start, int end)
    {
        var frames = new Dictionary<int, Vector32>[end - start];
        for (int i = start; i < end; i++)
        {
            TrackingSession session = exercise.GetSets()[i];
            frames[i - start] = TrackingPointChecks.ReadPoints(session, jointIds);
        }
        return frames;
    }

    /// <summary>
    /// A struct, so helpers take it by ref; Messages is a list reference shared by every copy of
    /// the same result.
    /// </summary>
    public struct EvaluationResult
    {
        public bool IsValid;
        public bool SquatPassed;
        public bool BalancePassed;
        public List<FailureMessage> Messages;

        public EvaluationResult(bool valid)
        {
            IsValid = false;
            SquatPassed = false;
            BalancePassed = false;
            Messages = new List<FailureMessage>();
        }

        /// <summary>
        /// Reason holds the exercise the message is about.
        /// </summary>
        public struct FailureMessage
        {
            public ExerciseId Reason;
            public string Message;

            public FailureMessage(ExerciseId reason, string message)
            {
                Reason = reason;
                Message = message;
            }
        }
    }
}
