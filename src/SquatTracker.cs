/*
 * Tracks one squat attempt frame by frame as a phase machine that only moves forward. Begin stores
 * the starting placement and clears every counter. Each CheckFrame reads the leg and spine
 * landmarks and turns the knee bend into a progress value clamped to 0..1. A phase advances when
 * its condition holds on enough frames, and a frame may return a failure. GetFinalResult turns the
 * phase reached into the overall verdict. Knee and hip angles are measured against baselines taken
 * as the smallest values seen while calibrating. Snapshot reads the latest progress, tilt and
 * phase under the lock that CheckFrame holds while it updates its phase state.
 */
using System;
using System.Collections.Generic;
using Gallabex.BaseDataTypes;

/// <summary>
/// Follows a squat frame by frame and reports the failures found.
/// </summary>
internal sealed partial class SquatTracker : IFrameRule
{
    private SquatSide side;
    private Placement placement;
    /// <summary>
    /// Knee angle in radians that counts as full depth; ratio and progress are the knee angle
    /// divided by this.
    /// </summary>
    private double maxAngle;
    private SquatPhase phase;
    /// <summary>
    /// Largest ratio seen since Begin; in MoveUp a wrong position only fails while the knee is
    /// still bent more than half of this.
    /// </summary>
    private double maxRatio;
    /// <summary>
    /// Shared counter of qualifying frames in a row; each phase resets it when it advances or when
    /// its condition breaks.
    /// </summary>
    private int stableFrames;
    /// <summary>
    /// Counts bad frames in WaitInitialPosition without resetting on good ones, so 10 misses in
    /// total fail, not 10 in a row.
    /// </summary>
    private int initialPositionMisses;
    /// <summary>
    /// Also cumulative: frames in Init with progress above 0.5 add up until 10 trigger the
    /// early-bend failure.
    /// </summary>
    private int earlyBendFrames;
    private int tooDeepFrames;
    /// <summary>
    /// Frames counted up to 10 where the hip angle passed its threshold; fewer than 10 at
    /// completion make the squat fail as badly shaped.
    /// </summary>
    private int hipBendFrames;
    /// <summary>
    /// Consecutive frames with a spine angle of at least 35 degrees; once it reaches 10 the spine
    /// check stops for the rest of the attempt.
    /// </summary>
    private int spineFrames;
    private double kneeBaseline;
    private int kneeSamples;
    private double hipBaseline;
    /// <summary>
    /// Smallest height of the lower hip-angle point seen while the hip is calibrating; it is the
    /// vertical reference for the hip angle.
    /// </summary>
    private double lowestKneeHeight;
    private int hipSamples;
    /// <summary>Hips, knees, ankles and the spine shoulder, which the knee, hip and spine angles read.</summary>
    private static readonly IEnumerable<int> JointIds = new[] { 12, 13, 14, 16, 17, 18, 20 };
    private object sync = new object();
    /// <summary>
    /// -1 means no valid progress; Snapshot shows this while waiting or when a frame cannot be
    /// measured.
    /// </summary>
    private double currentProgress = -1d;
    private double currentTilt = -1d;
    /// <summary>
    /// The knee and hip baselines keep adapting while these are true; each turns false after 100
    /// samples or once the phase passes MoveDown.
    /// </summary>
    private bool calibratingKnee = true;
    private bool calibratingHip = true;

    /// <summary>
    /// Left and Right squats reach full depth at pi/6 (30 degrees); any other side gets pi/4 (45
    /// degrees). For example, a both-legs squat with a knee angle of 0.5 rad has a ratio of 0.5 /
    /// 0.785, about 0.64.
    /// </summary>
    public SquatTracker(SquatSide side)
    {
        this.side = side;
        if (side != SquatSide.Left && side != SquatSide.Right)
        {
            maxAngle = Math.PI / 4;
            return;
        }
        maxAngle = Math.PI / 6;
    }

    /// <summary>
    /// Must run before the first frame of each attempt. It restarts calibration and the phase
    /// machine, and keeps only side and maxAngle.
    /// </summary>
    public void Begin(Placement placement)
    {
        lock (sync)
        {
            this.placement = placement;
            phase = SquatPhase.WaitInitialPosition;
            currentProgress = -1d;
            currentTilt = -1d;
            maxRatio = 0d;
            stableFrames = 0;
            initialPositionMisses = 0;
            earlyBendFrames = 0;
            tooDeepFrames = 0;
            hipBendFrames = 0;
            kneeBaseline = 0d;
            calibratingKnee = true;
            kneeSamples = 0;
            hipBaseline = 0d;
            lowestKneeHeight = 0d;
            calibratingHip = true;
            hipSamples = 0;
            spineFrames = 0;
        }
    }

    public SquatSnapshot Snapshot()
    {
        lock (sync)
        {
            return new SquatSnapshot
            {
                Progress = currentProgress,
                Tilt = currentTilt,
                Phase = phase,
            };
        }
    }

    /// <summary>
    /// Returns at most one failure per frame. Later checks in the same frame only replace a
    /// success, because they test result.IsSuccess().
    /// </summary>
    public ExerciseResult CheckFrame(TrackingSession session)
    {
        var progress = ComputeProgress(
            session, ref placement,
            out var ratio, out var wrongPosition,
            out var hasHipAngle, out var hipAngle,
            out var kneeAngle,
            out var hasSpineAngle, out var spineAngle);
        if (ratio > maxRatio)
            maxRatio = ratio;

        var checkHip = false;
        var checkSpine = false;
        var result = ExerciseResult.Success;
        lock (sync)
        {
            currentProgress = progress;
            currentTilt = ratio;
            switch (phase)
            {
                case SquatPhase.WaitInitialPosition:
                    // In this phase wrongPosition means that both legs were not seen, whatever the
                    // side. Progress above 0.5 also counts as a miss. After 10 misses the failure
                    // is reported once and the phase still moves on to Init.
                    if (wrongPosition || progress < 0d || progress > 0.5)
                    {
                        initialPositionMisses++;
                        if (initialPositionMisses >= 10)
                        {
                            result = ExerciseResult.Failure(ExerciseFailureReason.SquatNoInitialPosition);
                            phase = SquatPhase.Init;
                        }
                        stableFrames = 0;
                    }
                    else
                    {
                        stableFrames++;
                        if (stableFrames >= 2)
                        {
                            phase = SquatPhase.Init;
                            stableFrames = 0;
                        }
                    }
                    // Progress stays hidden while waiting, even on good frames.
                    currentProgress = -1d;
                    break;

                case SquatPhase.Init:
                    if (wrongPosition || progress < 0d)
                    {
                        currentProgress = -1d;
                        stableFrames = 0;
                        break;
                    }
                    // Two frames in a row at or below half depth move on to Start. Deeper frames
                    // count as an early bend, and at 10 the squat fails and skips straight to
                    // MoveDown. For Both that failure is reported as no initial position.
                    if (progress <= 0.5)
                    {
                        stableFrames++;
                        if (stableFrames >= 2)
                        {
                            phase = SquatPhase.Start;
                            stableFrames = 0;
                        }
                        break;
                    }
                    earlyBendFrames++;
                    if (earlyBendFrames >= 10)
                    {
                        switch (side)
                        {
                            case SquatSide.Left:
                                result = ExerciseResult.Failure(ExerciseFailureReason.SquatLeftEarlyKneeBend);
                                break;
                            case SquatSide.Right:
                                result = ExerciseResult.Failure(ExerciseFailureReason.SquatRightEarlyKneeBend);
                                break;
                            case SquatSide.Both:
                                result = ExerciseResult.Failure(ExerciseFailureReason.SquatNoInitialPosition);
                                break;
                            default:
                                throw new NotImplementedException(StringTable.Resolve(1922772812));
                        }
                        phase = SquatPhase.MoveDown;
                    }
                    currentProgress = -1d;
                    stableFrames = 0;
                    break;

                case SquatPhase.Start:
                    if (wrongPosition)
                    {
                        currentProgress = -1d;
                        stableFrames = 0;
                        break;
                    }
                    // Start waits for two frames in a row at 0.3 or deeper. A wrong position only
                    // pauses it, without a failure.
                    if (progress >= 0.3)
                    {
                        stableFrames++;
                        if (stableFrames >= 2)
                        {
                            phase = SquatPhase.MoveDown;
                            stableFrames = 0;
                        }
                        break;
                    }
                    stableFrames = 0;
                    break;

                case SquatPhase.MoveDown:
                    // Every wrong-position frame while going down returns a failure, unlike the
                    // earlier phases.
                    if (wrongPosition)
                        result = ExerciseResult.Failure(ExerciseFailureReason.LegsInWrongPosition);
                    // Full depth must hold on 10 frames in a row. If it never does,
                    // GetFinalResult reports the squat as not deep enough.
                    if (progress >= 1d)
                    {
                        stableFrames++;
                        if (stableFrames >= 10)
                        {
                            phase = SquatPhase.MoveUp;
                            stableFrames = 0;
                        }
                    }
                    else
                    {
                        stableFrames = 0;
                    }
                    checkHip = true;
                    checkSpine = true;
                    break;

                case SquatPhase.MoveUp:
                    if (wrongPosition && ratio > 0.5 * maxRatio)
                        result = ExerciseResult.Failure(ExerciseFailureReason.LegsInWrongPosition);
                    // Five frames in a row back at 0 to 0.3 complete the squat. Completion fails
                    // as bad shape when the hip bend was counted on fewer than 10 frames.
                    if (progress >= 0d && progress <= 0.3)
                    {
                        stableFrames++;
                        if (stableFrames >= 5)
                        {
                            phase = SquatPhase.Complete;
                            if (hipBendFrames < 10 && result.IsSuccess())
                                result = ExerciseResult.Failure(ExerciseFailureReason.SquatBadShape);
                        }
                    }
                    else
                    {
                        stableFrames = 0;
                    }
                    // A knee angle above 2pi/3 (120 degrees) on 5 frames in a row fails as too
                    // deep on every following frame while it lasts. A failure already set this
                    // frame resets the streak.
                    if (progress >= 0d && kneeAngle > 2 * Math.PI / 3 && result.IsSuccess())
                    {
                        tooDeepFrames++;
                        if (tooDeepFrames >= 5)
                            result = ExerciseResult.Failure(ExerciseFailureReason.SquatTooDeep);
                    }
                    else
                    {
                        tooDeepFrames = 0;
                    }
                    // Hip bend only counts on the way up while still at least 0.7 deep.
                    if (progress >= 0.7)
                        checkHip = true;
                    checkSpine = true;
                    break;
            }

            if (hasHipAngle)
            {
                // The threshold starts at pi/12 and rises by 0.2 per radian of knee bend beyond
                // pi/3. For example, a knee angle of pi/2 gives 0.2618 + 0.5236 * 0.2 = 0.3665
                // rad, about 21 degrees.
                var threshold = Math.PI / 12;
                if (kneeAngle > Math.PI / 3)
                    threshold += (kneeAngle - Math.PI / 3) * 0.2;
                if (checkHip && hipBendFrames < 10 && hipAngle >= threshold)
                    hipBendFrames++;
            }

            if (hasSpineAngle && checkSpine && spineFrames < 10)
            {
                if (spineAngle >= 0.6108652381980153) // 35 degrees
                {
                    spineFrames++;
                    if (spineFrames >= 10 && result.IsSuccess())
                    {
                        // With the knee bent at least pi/3 a leaning spine is reported as too
                        // deep, otherwise as a bad spine. Because the counter stays at 10, this is
                        // reported at most once per attempt, and it is not reported at all when
                        // another failure took that frame.
                        result = kneeAngle >= Math.PI / 3
                            ? ExerciseResult.Failure(ExerciseFailureReason.SquatTooDeep)
                            : ExerciseResult.Failure(ExerciseFailureReason.SquatBadSpine);
                    }
                }
                else
                {
                    spineFrames = 0;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns -1 when there is no session or no frame value. Otherwise it returns the
    /// baseline-corrected knee angle over maxAngle, clamped to 0..1. ratio is the same value
    /// unclamped, and hip and spine angles are filled in only when their landmarks exist.
    /// </summary>
    private double ComputeProgress(
        TrackingSession session, ref Placement placement,
        out double ratio, out bool wrongPosition,
        out bool hasHipAngle, out double hipAngle,
        out double kneeAngle,
        out bool hasSpineAngle, out double spineAngle)
    {
        ratio = -1d;
        hipAngle = 0d;
        kneeAngle = 0d;
        hasHipAngle = false;
        hasSpineAngle = false;
        spineAngle = 0d;
        if (session == null)
        {
            wrongPosition = false;
            return -1d;
        }

        var points = TrackingPointChecks.ReadPoints(session, JointIds);
        var sideKind = ExerciseEvaluator.ClassifyFrame(points, ref placement, out _);
        wrongPosition = false;
        // Waiting needs both legs seen. On the way up, once the return streak has started, a side
        // mismatch is tolerated, but a frame classified as no side makes the frame unmeasurable.
        // Every other phase needs the tracker's own side.
        if (phase == SquatPhase.WaitInitialPosition)
        {
            if (sideKind != ExerciseEvaluator.SideKind.Both)
                wrongPosition = true;
        }
        else if (phase == SquatPhase.MoveUp && stableFrames > 0)
        {
            if (sideKind != ExerciseEvaluator.SideKind.Left
                && sideKind != ExerciseEvaluator.SideKind.Right
                && sideKind != ExerciseEvaluator.SideKind.Both)
                return -1d;
        }
        else
        {
            switch (side)
            {
                case SquatSide.Left:
                    if (sideKind != ExerciseEvaluator.SideKind.Left)
                        wrongPosition = true;
                    break;
                case SquatSide.Right:
                    if (sideKind != ExerciseEvaluator.SideKind.Right)
                        wrongPosition = true;
                    break;
                case SquatSide.Both:
                    if (sideKind != ExerciseEvaluator.SideKind.Both)
                        wrongPosition = true;
                    break;
                default:
                    throw new NotImplementedException(StringTable.Resolve(1922772812));
            }
        }

        ExerciseEvaluator.SideKind expected;
        switch (side)
        {
            case SquatSide.Left:
                expected = ExerciseEvaluator.SideKind.Left;
                break;
            case SquatSide.Right:
                expected = ExerciseEvaluator.SideKind.Right;
                break;
            case SquatSide.Both:
                expected = ExerciseEvaluator.SideKind.Both;
                break;
            default:
                throw new NotImplementedException(StringTable.Resolve(1922772812));
        }

        double value = 0d;
        if (!ExerciseEvaluator.TryComputeFrameValue(points, expected, ref value))
            return -1d;

        // The frame value is treated as the sine of half the angle. For example, 0.5 gives pi/3.
        var angle = 2d * Math.Asin(value);
        angle = SubtractKneeBaseline(angle);
        if (TryGetHipAngle(points, ref placement, side, out var hip))
        {
            hipAngle = hip;
            hasHipAngle = true;
        }
        if (TryGetSpineAngle(points, ref placement, side, out var spine))
        {
            spineAngle = spine;
            hasSpineAngle = true;
        }
        kneeAngle = angle;
        // Example: Both with a knee baseline of 0.1 and a raw angle of pi/3 gives 0.947 rad. That
        // is a ratio of about 1.21, and the method returns 1.
        ratio = angle / maxAngle;
        if (angle <= 0d)
            return 0d;
        if (angle >= maxAngle)
            return 1d;
        return ratio;
    }

    /// <summary>
    /// The baseline is the smallest angle over the first 100 samples, or over the samples until the
    /// phase passes MoveDown if that comes sooner. After calibration a straighter knee can give a
    /// negative angle, which ComputeProgress clamps to progress 0.
    /// </summary>
    private double SubtractKneeBaseline(double angle)
    {
        if (calibratingKnee)
        {
            if (kneeSamples == 0)
                kneeBaseline = angle;
            else if (angle < kneeBaseline)
                kneeBaseline = angle;
            kneeSamples++;
            if (kneeSamples >= 100
                || phase != SquatPhase.WaitInitialPosition && phase != SquatPhase.Init
                && phase != SquatPhase.Start && phase != SquatPhase.MoveDown)
                calibratingKnee = false;
        }
        return angle - kneeBaseline;
    }

    /// <summary>
    /// Uses points 13 and 14 for Left, 17 and 18 for Right, and their midpoints for Both. Missing
    /// points return false and leave the baselines untouched.
    /// </summary>
    private bool TryGetHipAngle(Dictionary<int, Vector32> points, ref Placement placement, SquatSide side, out double angle)
    {
        Vector32 upper, lower;
        switch (side)
        {
            case SquatSide.Left:
                if (!points.TryGetValue(13, out var leftUpper) || !points.TryGetValue(14, out var leftLower))
                {
                    angle = 0d;
                    return false;
                }
                upper = placement.Apply(leftUpper);
                lower = placement.Apply(leftLower);
                break;
            case SquatSide.Right:
                if (!points.TryGetValue(17, out var rightUpper) || !points.TryGetValue(18, out var rightLower))
                {
                    angle = 0d;
                    return false;
                }
                upper = placement.Apply(rightUpper);
                lower = placement.Apply(rightLower);
                break;
            case SquatSide.Both:
                if (!points.TryGetValue(13, out var upperLeft) || !points.TryGetValue(17, out var upperRight)
                    || !points.TryGetValue(14, out var lowerLeft) || !points.TryGetValue(18, out var lowerRight))
                {
                    angle = 0d;
                    return false;
                }
                upper = placement.Apply(0.5 * (upperLeft + upperRight));
                lower = placement.Apply(0.5 * (lowerLeft + lowerRight));
                break;
            default:
                angle = 0d;
                return false;
        }

        if (calibratingHip)
        {
            if (hipSamples == 0)
                lowestKneeHeight = lower.Y;
            else if (lower.Y < lowestKneeHeight)
                lowestKneeHeight = lower.Y;
        }
        // The vertical part is measured from the lowest lower point seen, and the horizontal part
        // from the current lower point.
        angle = Math.Atan2(upper.Y - lowestKneeHeight, upper.X - lower.X);
        angle = SubtractHipBaseline(angle);
        return true;
    }

    /// <summary>
    /// Same minimum-based baseline as the knee, with its own sample count.
    /// </summary>
    private double SubtractHipBaseline(double angle)
    {
        if (calibratingHip)
        {
            if (hipSamples == 0)
                hipBaseline = angle;
            else if (angle < hipBaseline)
                hipBaseline = angle;
            hipSamples++;
            if (hipSamples >= 100
                || phase != SquatPhase.WaitInitialPosition && phase != SquatPhase.Init
                && phase != SquatPhase.Start && phase != SquatPhase.MoveDown)
                calibratingHip = false;
        }
        angle -= hipBaseline;
        return angle;
    }

    /// <summary>
    /// Angle of the line from the midpoint of points 12 and 16 up to point 20, after placement.
    /// Unlike the knee and hip angles, it has no baseline subtracted.
    /// </summary>
    private bool TryGetSpineAngle(Dictionary<int, Vector32> points, ref Placement placement, SquatSide side, out double angle)
    {
        if (!points.TryGetValue(12, out var left) || !points.TryGetValue(16, out var right) || !points.TryGetValue(20, out var top))
        {
            angle = 0d;
            return false;
        }
        var bottom = placement.Apply(0.5 * (left + right));
        var upper = placement.Apply(top);
        angle = Math.Atan2(upper.Y - bottom.Y, upper.X - bottom.X);
        return true;
    }

    /// <summary>
    /// Phases before MoveUp, apart from waiting, mean full depth never held on 10 frames, so the
    /// result is not deep enough. In MoveUp a both-legs squat lacks its final position and a
    /// one-sided squat is not completed. The state is not changed.
    /// </summary>
    public ExerciseResult GetFinalResult()
    {
        lock (sync)
        {
            switch (phase)
            {
                case SquatPhase.WaitInitialPosition:
                    return ExerciseResult.Failure(ExerciseFailureReason.SquatNoInitialPosition);
                case SquatPhase.Init:
                case SquatPhase.Start:
                case SquatPhase.MoveDown:
                    return ExerciseResult.Failure(ExerciseFailureReason.SquatNotDeepEnough);
                case SquatPhase.MoveUp:
                    return ExerciseResult.Failure(side == SquatSide.Both
                        ? ExerciseFailureReason.SquatNoFinalPosition
                        : ExerciseFailureReason.SquatNotCompleted);
                case SquatPhase.Complete:
                    return ExerciseResult.Success;
                default:
                    throw new ApplicationException(string.Format(StringTable.Resolve(1922772892), phase));
            }
        }
    }

    /// <summary>
    /// Plain copy of the three values, so a reader gets one frame's state.
    /// </summary>
    public sealed class SquatSnapshot
    {
        public double Progress;
        public double Tilt;
        public SquatPhase Phase;
    }

    /// <summary>
    /// Phases only move forward; only Begin returns to WaitInitialPosition. Complete has no case in
    /// CheckFrame, so later frames return success until Begin.
    /// </summary>
    public enum SquatPhase
    {
        WaitInitialPosition = 0,
        Init = 1,
        Start = 2,
        MoveDown = 3,
        MoveUp = 4,
        Complete = 5,
    }
}
