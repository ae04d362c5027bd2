/*
 * Estimates per-frame knee and ankle points from a grid of surface cells and writes them, keyed by
 * tracking session and point type, into the dictionary that AnalyzeExercise receives. For each
 * squat recording and side, row scans of the leg surface give a profile curve. Its fold and shank
 * lines yield a shank reference point and a linear model of knee-to-shank distance against the
 * sine of half the bend angle. Fits are equalised between sides, optionally refit, applied per
 * frame, and replaced by depth or shank offsets where they fail. Averaged fits then serve the
 * stand-still, balance and side-bend recordings, before anatomic ankles and feet are added.
 */
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using Gallabex.PostureAssessment.TrackingPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Holds no state apart from the static readonly switches below, which pick the refit passes and
/// the scaling that AnalyzeExercise applies. All per-run data travel through parameters and the
/// session dictionary.
/// </summary>
internal static class ExerciseAnalyzer
{
    /// <summary>
    /// Null stands for the automatic choice of the nullable modes below: refit only the sides whose
    /// knee series came back null.
    /// </summary>
    static readonly bool? AutoChoice = default(bool?);

    /// <summary>
    /// When true, every EqualizeFits call is skipped, so left and right fits keep their own
    /// intercepts.
    /// </summary>
    static readonly bool SkipSideEqualization = false;

    /// <summary>
    /// When true, IsSegmentRatioValid accepts every knee, so FindKneePoints never rejects a whole
    /// series over the thigh to shank length ratio.
    /// </summary>
    static readonly bool SkipSegmentRatioCheck = false;

    /// <summary>
    /// When true, TryFitAngleModel stores a flat fit equal to its line's value at the largest
    /// sample sine, instead of the sloped line.
    /// </summary>
    static readonly bool UseConstantAngleFit = false;

    /// <summary>
    /// When true, AnalyzeExercise runs CrossFitMissingSides, which copies fits between the two-leg
    /// squat and the single-leg squat of the same side.
    /// </summary>
    static readonly bool UseCrossSideFit = false;

    /// <summary>
    /// Null refits only the sides without a result, true refits all sides, false skips the flat fit.
    /// </summary>
    static readonly bool? FlatFitMode = false;

    /// <summary>
    /// Null refits only the sides without a result, true refits all sides, false skips the distance fit.
    /// </summary>
    static readonly bool? DistanceFitMode = AutoChoice;

    /// <summary>
    /// None disables the rescaling of knee points in FindKneePoints. Offset rescales with a zero
    /// offset. Scaled rescales with the side's angle as offset, through the offsetFactor that
    /// AnalyzeExercise derives.
    /// </summary>
    static readonly ScalingMode ScalingModeSetting = ScalingMode.None;

    /// <summary>
    /// Averages the height of the reference point over the stand still range and stores it as the scale factor.
    /// </summary>
    public static void ComputeSegmentAverage(TrackingPointEvaluator evaluator, Record record, ExerciseRanges ranges)
    {
        // With an empty or inverted range the average is skipped and the default factor below is
        // stored.
        FrameRange range = ranges.StandStillFaceView;
        if (range.EndFrame > range.StartFrame)
        {
            Placement transform = evaluator.GetPrimaryTransform();
            // Single throws unless exactly one stand-still recording exists.
            ExerciseRecord exercise = record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.StandStillFaceView);

            double heightSum = 0;
            int count = 0;
            // Frame numbers of the range index the exercise's sets directly.
            for (int i = range.StartFrame; i < range.EndFrame; i++)
            {
                StateSnapshot snapshot = exercise.GetSets()[i].GetPrimaryStore();
                // Frames whose state entry 3 is zero are skipped, so they neither add a height nor
                // raise the count.
                if (snapshot.GetTrackStates()[3] != 0)
                {
                    Vector32 point = FrameIndexer.GetTrackingPoint(snapshot, 3);
                    // Only the Y component after the primary transform is summed; X and Z are
                    // ignored.
                    heightSum += transform.Apply(point).Y;
                    count++;
                }
            }

            if (count != 0)
            {
                // Example: heights 1.50, 1.54 and 1.58 over three frames give a scale factor of
                // 1.54.
                heightSum /= count;
                evaluator.SetScaleFactor(heightSum);
                return;
            }
        }

        // Reached on an empty range or when no frame qualified. A stored factor equal to
        // ScoreScale corresponds to a ratio of 1 in the scale factor / ScoreScale divisions used
        // throughout this class.
        evaluator.SetScaleFactor(ScoringWeights.ScoreScale);
    }

    /// <summary>
    /// Coverage rule for a per-frame series. From 10 frames on, at least 75 % must have a value, so
    /// 15 of 20 frames pass and 14 fail. Below 10 frames every frame must have one. Zero of zero
    /// frames passes.
    /// </summary>
    private static bool HasEnoughSamples(int count, int total)
    {
        if (total >= 10)
        {
            return count >= 0.75 * total;
        }

        return count == total;
    }

    /// <summary>
    /// Estimates the anatomic knee and ankle points of all exercises and stores them per tracking session.
    /// </summary>
    public static void AnalyzeExercise(
        TrackingPointEvaluator evaluator,
        Record record,
        ExerciseRanges ranges,
        bool useSmoothing,
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession,
        CancellationToken cancellationToken)
    {
        // Single throws unless the record holds exactly one recording of each exercise requested
        // here and below.
        ExerciseRecord squatExercise = record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.Squat);

        // Both sides of the two-leg squat are tracked first. The cancellation checks between these
        // long steps end the run with OperationCanceledException before the next step starts.
        TrackLeg(evaluator, squatExercise, SideKind.Left, ref ranges.Squat, out LegTrackingState squatLeftLeg, out LinearFit squatLeftFit, out double squatLeftAngle);
        cancellationToken.ThrowIfCancellationRequested();
        TrackLeg(evaluator, squatExercise, SideKind.Right, ref ranges.Squat, out LegTrackingState squatRightLeg, out LinearFit squatRightFit, out double squatRightAngle);
        cancellationToken.ThrowIfCancellationRequested();

        ExerciseRecord leftOnlyExercise = record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.SquatLeft);
        // Each single-leg squat is tracked for its own side only, so it supplies a second,
        // independent fit for that leg.
        TrackLeg(evaluator, leftOnlyExercise, SideKind.Left, ref ranges.SquatLeft, out LegTrackingState leftOnlyLeg, out LinearFit leftOnlyFit, out double leftOnlyAngle);
        cancellationToken.ThrowIfCancellationRequested();

        ExerciseRecord rightOnlyExercise = record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.SquatRight);
        TrackLeg(evaluator, rightOnlyExercise, SideKind.Right, ref ranges.SquatRight, out LegTrackingState rightOnlyLeg, out LinearFit rightOnlyFit, out double rightOnlyAngle);

        // Equalising needs a shank point on both sides. It keeps each fit's value at the side's
        // own angle and makes intercept plus shank height the same for both legs.
        if (squatLeftLeg.ShankPoint.HasValue && squatRightLeg.ShankPoint.HasValue && !SkipSideEqualization)
        {
            EqualizeFits(ref squatLeftFit, squatLeftAngle, 0, squatLeftLeg.ShankPoint.Value.Y, ref squatRightFit, squatRightAngle, 0, squatRightLeg.ShankPoint.Value.Y);
            cancellationToken.ThrowIfCancellationRequested();
        }

        // Kept for EstimateAnatomicAnkle at the end, which maps stored points back through it.
        Placement secondary = evaluator.GetSecondaryTransform();
        // offsetFactor is 1 only for Scaled. So Offset rescales knee points with a zero angle
        // offset, while Scaled uses each side's angle.
        bool useScaling = ScalingModeSetting != ScalingMode.None;
        double offsetFactor = ScalingModeSetting == ScalingMode.Scaled ? 1 : 0;

        // Each call yields null knee and ankle arrays when the side has no shank point or when
        // fewer frames have knees than HasEnoughSamples accepts. The later passes test these nulls
        // to decide what to refit.
        ComputeSideSeries(squatExercise, ref ranges.Squat, squatLeftLeg, squatLeftFit, out Vector32?[] squatLeftKnees, out Vector32?[] squatLeftAnkles, useScaling, squatLeftAngle * offsetFactor, false);
        ComputeSideSeries(squatExercise, ref ranges.Squat, squatRightLeg, squatRightFit, out Vector32?[] squatRightKnees, out Vector32?[] squatRightAnkles, useScaling, squatRightAngle * offsetFactor, false);
        ComputeSideSeries(leftOnlyExercise, ref ranges.SquatLeft, leftOnlyLeg, leftOnlyFit, out Vector32?[] leftOnlyKnees, out Vector32?[] leftOnlyAnkles, useScaling, leftOnlyAngle * offsetFactor, false);
        ComputeSideSeries(rightOnlyExercise, ref ranges.SquatRight, rightOnlyLeg, rightOnlyFit, out Vector32?[] rightOnlyKnees, out Vector32?[] rightOnlyAnkles, useScaling, rightOnlyAngle * offsetFactor, false);
        cancellationToken.ThrowIfCancellationRequested();

        if (UseCrossSideFit)
        {
            CrossFitMissingSides(ranges, squatExercise,
                squatLeftLeg, squatLeftAngle, ref squatLeftFit, ref squatLeftKnees, ref squatLeftAnkles,
                squatRightLeg, squatRightAngle, ref squatRightFit, ref squatRightKnees, ref squatRightAnkles,
                leftOnlyExercise, leftOnlyLeg, leftOnlyAngle, ref leftOnlyFit, ref leftOnlyKnees, ref leftOnlyAnkles,
                rightOnlyExercise, rightOnlyLeg, rightOnlyAngle, ref rightOnlyFit, ref rightOnlyKnees, ref rightOnlyAnkles,
                useScaling, offsetFactor);
            cancellationToken.ThrowIfCancellationRequested();
        }

        // Runs when FlatFitMode is null, in which case only sides with null series are flattened,
        // or true, in which case the last argument forces every side.
        if (!FlatFitMode.HasValue || FlatFitMode.Value)
        {
            FlatFitSides(ranges, squatExercise,
                squatLeftLeg, squatLeftAngle, ref squatLeftFit, ref squatLeftKnees, ref squatLeftAnkles,
                squatRightLeg, squatRightAngle, ref squatRightFit, ref squatRightKnees, ref squatRightAnkles,
                leftOnlyExercise, leftOnlyLeg, leftOnlyAngle, ref leftOnlyFit, ref leftOnlyKnees, ref leftOnlyAnkles,
                rightOnlyExercise, rightOnlyLeg, rightOnlyAngle, ref rightOnlyFit, ref rightOnlyKnees, ref rightOnlyAnkles,
                useScaling, offsetFactor, FlatFitMode.HasValue && FlatFitMode.Value);
            cancellationToken.ThrowIfCancellationRequested();
        }

        // Same rule for the distance fit. With DistanceFitMode at the automatic choice, it refits
        // only the sides whose series are still null.
        if (!DistanceFitMode.HasValue || DistanceFitMode.Value)
        {
            DistanceFitSides(ranges, squatExercise,
                squatLeftLeg, squatLeftAngle, ref squatLeftFit, ref squatLeftKnees, ref squatLeftAnkles,
                squatRightLeg, squatRightAngle, ref squatRightFit, ref squatRightKnees, ref squatRightAnkles,
                leftOnlyExercise, leftOnlyLeg, leftOnlyAngle, ref leftOnlyFit, ref leftOnlyKnees, ref leftOnlyAnkles,
                rightOnlyExercise, rightOnlyLeg, rightOnlyAngle, ref rightOnlyFit, ref rightOnlyKnees, ref rightOnlyAnkles,
                useScaling, offsetFactor, DistanceFitMode.HasValue && DistanceFitMode.Value);
            cancellationToken.ThrowIfCancellationRequested();
        }

        // A two-leg squat side keeps its curve-based points only when the other side also produced
        // a series. Otherwise both its knee and its ankle fall back to the depth and shank
        // estimates. The single-leg squats pass true because they have no partner.
        StoreLegResults(squatLeftKnees, squatLeftAnkles, squatLeftLeg, squatExercise, ref ranges.Squat, evaluator, useSmoothing, trackingBySession, squatRightKnees != null);
        StoreLegResults(squatRightKnees, squatRightAnkles, squatRightLeg, squatExercise, ref ranges.Squat, evaluator, useSmoothing, trackingBySession, squatLeftKnees != null);
        StoreLegResults(leftOnlyKnees, leftOnlyAnkles, leftOnlyLeg, leftOnlyExercise, ref ranges.SquatLeft, evaluator, useSmoothing, trackingBySession, true);
        StoreLegResults(rightOnlyKnees, rightOnlyAnkles, rightOnlyLeg, rightOnlyExercise, ref ranges.SquatRight, evaluator, useSmoothing, trackingBySession, true);
        cancellationToken.ThrowIfCancellationRequested();

        // Ankle-level points are computed per side from the knee series, and a null knee series
        // gives a null Angles array. For the single-leg recordings a null leg, from an empty
        // range, gives no result at all.
        Placement primary = evaluator.GetPrimaryTransform();
        JointResult squatLeftJoint = ComputeJointResult(squatExercise, SideKind.Left, ref ranges.Squat, ref primary, squatLeftLeg.Frames, squatLeftKnees);
        JointResult squatRightJoint = ComputeJointResult(squatExercise, SideKind.Right, ref ranges.Squat, ref primary, squatRightLeg.Frames, squatRightKnees);
        JointResult leftOnlyJoint = leftOnlyLeg == null ? null : ComputeJointResult(leftOnlyExercise, SideKind.Left, ref ranges.SquatLeft, ref primary, leftOnlyLeg.Frames, leftOnlyKnees);
        JointResult rightOnlyJoint = rightOnlyLeg == null ? null : ComputeJointResult(rightOnlyExercise, SideKind.Right, ref ranges.SquatRight, ref primary, rightOnlyLeg.Frames, rightOnlyKnees);
        cancellationToken.ThrowIfCancellationRequested();

        // Each side averages the fits of its two squat recordings, counting only the recordings
        // whose knee series survived.
        AverageAngleResult leftAverage = AverageShankFits(squatLeftLeg, squatLeftFit, squatLeftKnees != null, leftOnlyLeg, leftOnlyFit, leftOnlyKnees != null);
        AverageAngleResult rightAverage = AverageShankFits(squatRightLeg, squatRightFit, squatRightKnees != null, rightOnlyLeg, rightOnlyFit, rightOnlyKnees != null);
        if (leftAverage.HasAverage && rightAverage.HasAverage && !SkipSideEqualization)
        {
            // Anchored at x 0 with x 1 held: each averaged fit keeps its value at a sine of 1,
            // while intercept plus average shank height is made equal across sides.
            EqualizeFits(ref leftAverage.Fit, 1, 0, leftAverage.Average, ref rightAverage.Fit, 1, 0, rightAverage.Average);
        }
        cancellationToken.ThrowIfCancellationRequested();

        // Medians of knee-to-ankle geometry from near-straight frames of both squat recordings of
        // a side. ExtrapolateAnklePoints uses them to extend the ankle estimates.
        TrajectoryStats leftStats = ComputeTrajectoryStats(squatLeftLeg, leftOnlyLeg, squatLeftJoint, leftOnlyJoint);
        TrajectoryStats rightStats = ComputeTrajectoryStats(squatRightLeg, rightOnlyLeg, squatRightJoint, rightOnlyJoint);
        cancellationToken.ThrowIfCancellationRequested();

        // Mean averaged shank height over the sides that have one. It stays 0 when neither side
        // has an average, and the floor below then raises it.
        double shankHeight = 0;
        int heightCount = 0;
        if (leftAverage.HasAverage)
        {
            shankHeight += leftAverage.Average;
            heightCount++;
        }
        if (rightAverage.HasAverage)
        {
            shankHeight += rightAverage.Average;
            heightCount++;
        }
        if (heightCount != 0)
        {
            shankHeight /= heightCount;
        }

        // Floor proportional to the evaluator's scale ratio. A ratio of 1 makes the floor equal
        // ToleranceRatio.
        double minimumHeight = ScoringWeights.ToleranceRatio * evaluator.GetScaleFactor() / ScoringWeights.ScoreScale;
        if (shankHeight < minimumHeight)
        {
            shankHeight = minimumHeight;
        }

        // The stand-still recording has no fit of its own. Each side therefore reuses the averaged
        // fit, the trajectory statistics and the shared shank height.
        ExerciseRecord standStillExercise = record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.StandStillFaceView);
        LegResult standStillLeft = ComputeLegResult(evaluator, standStillExercise, SideKind.Left, ref ranges.StandStillFaceView, leftAverage, leftStats, shankHeight);
        LegResult standStillRight = ComputeLegResult(evaluator, standStillExercise, SideKind.Right, ref ranges.StandStillFaceView, rightAverage, rightStats, shankHeight);
        // As with the squat, curve results are stored only when the opposite side also has them.
        // Knee and ankle are decided separately, so one side may store a curve knee together with
        // a fallback ankle.
        StoreKneeResult(standStillLeft, standStillExercise, ref ranges.StandStillFaceView, evaluator, useSmoothing, trackingBySession, standStillRight.Values != null);
        StoreKneeResult(standStillRight, standStillExercise, ref ranges.StandStillFaceView, evaluator, useSmoothing, trackingBySession, standStillLeft.Values != null);
        StoreAnkleResult(standStillLeft, standStillExercise, ref ranges.StandStillFaceView, evaluator, useSmoothing, trackingBySession, standStillRight.SecondValues != null);
        StoreAnkleResult(standStillRight, standStillExercise, ref ranges.StandStillFaceView, evaluator, useSmoothing, trackingBySession, standStillLeft.SecondValues != null);

        ExerciseRecord balanceLeftExercise = record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.BalanceLeftLeg);
        // A balance recording stores its own result regardless of the other leg.
        ProcessBalanceLeg(evaluator, balanceLeftExercise, SideKind.Left, ref ranges.BalanceLeftLeg, leftAverage, leftStats, shankHeight, useSmoothing, trackingBySession);
        ExerciseRecord balanceRightExercise = record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.BalanceRightLeg);
        ProcessBalanceLeg(evaluator, balanceRightExercise, SideKind.Right, ref ranges.BalanceRightLeg, rightAverage, rightStats, shankHeight, useSmoothing, trackingBySession);

        ExerciseRecord sideBendExercise = record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.SideBend);
        // One range covers both side-bend halves: the earliest start, the latest end and the
        // higher frame rate. Example: halves 10–60 and 50–120 give 10–120.
        FrameRange sideBendRange = new FrameRange(
            Math.Min(ranges.SideBendLeft.StartFrame, ranges.SideBendRight.StartFrame),
            Math.Max(ranges.SideBendLeft.EndFrame, ranges.SideBendRight.EndFrame),
            Math.Max(ranges.SideBendLeft.FrameRate, ranges.SideBendRight.FrameRate));
        LegResult sideBendLeft = ComputeLegResult(evaluator, sideBendExercise, SideKind.Left, ref sideBendRange, leftAverage, leftStats, shankHeight);
        LegResult sideBendRight = ComputeLegResult(evaluator, sideBendExercise, SideKind.Right, ref sideBendRange, rightAverage, rightStats, shankHeight);
        StoreKneeResult(sideBendLeft, sideBendExercise, ref sideBendRange, evaluator, useSmoothing, trackingBySession, sideBendRight.Values != null);
        StoreKneeResult(sideBendRight, sideBendExercise, ref sideBendRange, evaluator, useSmoothing, trackingBySession, sideBendLeft.Values != null);
        StoreAnkleResult(sideBendLeft, sideBendExercise, ref sideBendRange, evaluator, useSmoothing, trackingBySession, sideBendRight.SecondValues != null);
        StoreAnkleResult(sideBendRight, sideBendExercise, ref sideBendRange, evaluator, useSmoothing, trackingBySession, sideBendLeft.SecondValues != null);

        // Scale ratio, passed on as the depth step for InterpolateAtHeight.
        double depthScale = evaluator.GetScaleFactor() / ScoringWeights.ScoreScale;
        // Must follow the storing above, because it reads the stored anatomic knee and technical
        // ankle back from trackingBySession.
        EstimateAnatomicAnkle(ExerciseId.Squat, ranges.Squat, SideKind.Left, record, trackingBySession, shankHeight, depthScale, ref secondary, useSmoothing);
        EstimateAnatomicAnkle(ExerciseId.Squat, ranges.Squat, SideKind.Right, record, trackingBySession, shankHeight, depthScale, ref secondary, useSmoothing);
        EstimateAnatomicAnkle(ExerciseId.SquatLeft, ranges.SquatLeft, SideKind.Left, record, trackingBySession, shankHeight, depthScale, ref secondary, useSmoothing);
        EstimateAnatomicAnkle(ExerciseId.SquatRight, ranges.SquatRight, SideKind.Right, record, trackingBySession, shankHeight, depthScale, ref secondary, useSmoothing);

        // The foot processor is sized for the longest recording. Each exercise is tracked within
        // its own range, and its results are written through StoreValues with the identity
        // placement, so foot values are stored unchanged.
        var footProcessor = new FootTrackingProcessor(evaluator.GetScaleFactor(), record.Exercises.Max(e => e.GetSetCount()));
        Placement placement = Placement.Identity;
        foreach (ExerciseRecord exercise in record.Exercises)
        {
            FrameRange bounds = ExerciseRanges.RangeFor(ranges, exercise.GetExerciseId());
            // bounds is declared inside the loop, so each callback captures the range of its own
            // exercise.
            footProcessor.TrackFeet(exercise, bounds, FloorExtensions.GetRecordFloor(record),
                (values, type) => StoreValues(values, exercise, ref bounds, type, ref placement, trackingBySession));
        }
    }

    /// <summary>
    /// Places the anatomic ankle, frame by frame, on the segment between the stored anatomic knee
    /// and the stored technical ankle, at the shared shank height. Both inputs are read back from
    /// trackingBySession through the inverse of the placement, and the result is stored through the
    /// same placement.
    /// </summary>
    private static void EstimateAnatomicAnkle(
        ExerciseId exerciseId,
        FrameRange range,
        SideKind side,
        Record record,
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession,
        double shankHeight,
        double depthScale,
        ref Placement placement,
        bool useSmoothing)
    {
        GetSideJoints(side, out _, out _, out _, out _, out TrackingPointType kneeAnatomic, out TrackingPointType ankleAnatomic, out _, out _, out TrackingPointType technicalAnkle);

        ExerciseRecord exercise = record.Exercises.Single(e => e.GetExerciseId() == exerciseId);
        // One slot per frame of the range. A slot stays null where no point could be interpolated.
        var points = new Vector32?[range.FrameCount()];
        IReadOnlyList<TrackedValue> knees = CollectTrackedPoints(trackingBySession, exercise, range, kneeAnatomic, ref placement);
        IReadOnlyList<TrackedValue> ankles = CollectTrackedPoints(trackingBySession, exercise, range, technicalAnkle, ref placement);
        InterpolateAtHeight(points, knees, ankles, shankHeight, range, depthScale, ref placement);
        // Stored through StorePoints, so its gaps are filled or smoothed like the other series.
        StorePoints(points, exercise, ref range, ankleAnatomic, ref placement, useSmoothing, trackingBySession);
    }

    /// <summary>
    /// Reads one tracking point type for every frame of the range from the session dictionary. A
    /// missing session, a missing type or a value failing IsTracked gives a NotTracked entry at
    /// zero. Found values are mapped through the inverse placement, which undoes the Apply done
    /// when they were stored.
    /// </summary>
    private static IReadOnlyList<TrackedValue> CollectTrackedPoints(
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession,
        ExerciseRecord exercise,
        FrameRange range,
        TrackingPointType type,
        ref Placement placement)
    {
        var values = new TrackedValue[range.FrameCount()];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = new TrackedValue(TrackingState.NotTracked, Vector32.Zero);
            // Entry i of the result belongs to set StartFrame + i.
            TrackingSession session = exercise.GetSets()[range.StartFrame + i];
            if (trackingBySession.TryGetValue(session, out Dictionary<TrackingPointType, TrackedValue> points))
            {
                if (points.TryGetValue(type, out TrackedValue value) && value.IsTracked())
                {
                    values[i].Tracking = value.Tracking;
                    values[i].Value = placement.ApplyInverse(value.Value);
                }
            }
        }

        return values;
    }

    /// <summary>
    /// For each frame with both points, finds where the line from the upper to the lower point
    /// crosses the given height, then adds a fixed depth step. The upper point must lie more than
    /// 0.1 above the height. The lower point is not checked, so a lower point above the height
    /// gives t &gt; 1 and a point beyond it.
    /// </summary>
    private static void InterpolateAtHeight(
        Vector32?[] result,
        IReadOnlyList<TrackedValue> upper,
        IReadOnlyList<TrackedValue> lower,
        double height,
        FrameRange range,
        double depthScale,
        ref Placement placement)
    {
        // Example: a scale ratio of 1 moves each result 0.05 along Z.
        double depthOffset = depthScale * 0.05;
        for (int i = 0; i < range.FrameCount(); i++)
        {
            TrackedValue top = upper[i];
            if (top.IsTracked() && top.Value.Y > height + 0.1)
            {
                TrackedValue bottom = lower[i];
                if (bottom.IsTracked())
                {
                    Vector32 start = top.Value;
                    Vector32 end = bottom.Value;
                    // Example: upper Y 0.50, lower Y 0.08 and height 0.10 give t = (0.10 − 0.50) /
                    // (0.08 − 0.50) ≈ 0.952, a point just above the lower one.
                    double t = (height - start.Y) / (end.Y - start.Y);
                    Vector32 point = start + t * (end - start);
                    point.Z += depthOffset;
                    result[i] = point;
                }
            }
        }
    }

    /// <summary>
    /// Fills a failed side of one squat recording from the fit of the other recording of the same
    /// leg, then recomputes the affected series. Squat sides are filled first from the single-leg
    /// fits, then re-equalised and recomputed together. The single-leg sides are then filled from
    /// the possibly updated squat fits.
    /// </summary>
    private static void CrossFitMissingSides(
        ExerciseRanges ranges, ExerciseRecord squatExercise,
        LegTrackingState leftLeg, double leftAngle, ref LinearFit leftFit, ref Vector32?[] leftKnees, ref Vector32?[] leftAnkles,
        LegTrackingState rightLeg, double rightAngle, ref LinearFit rightFit, ref Vector32?[] rightKnees, ref Vector32?[] rightAnkles,
        ExerciseRecord leftOnlyExercise, LegTrackingState leftOnlyLeg, double leftOnlyAngle, ref LinearFit leftOnlyFit, ref Vector32?[] leftOnlyKnees, ref Vector32?[] leftOnlyAnkles,
        ExerciseRecord rightOnlyExercise, LegTrackingState rightOnlyLeg, double rightOnlyAngle, ref LinearFit rightOnlyFit, ref Vector32?[] rightOnlyKnees, ref Vector32?[] rightOnlyAnkles,
        bool useScaling, double offsetFactor)
    {
        bool refit = false;
        // Requires a shank point on the target, since TransferFit anchors on its height. It also
        // requires a series on the source, which implies the source had a shank point too.
        if (leftKnees == null && leftLeg != null && leftLeg.ShankPoint.HasValue && leftOnlyKnees != null)
        {
            TransferFit(ref leftOnlyFit, 0, leftOnlyLeg.ShankPoint.Value.Y, ref leftFit, leftAngle, 0, leftLeg.ShankPoint.Value.Y);
            refit = true;
        }

        if (rightKnees == null && rightLeg != null && rightLeg.ShankPoint.HasValue && rightOnlyKnees != null)
        {
            TransferFit(ref rightOnlyFit, 0, rightOnlyLeg.ShankPoint.Value.Y, ref rightFit, rightAngle, 0, rightLeg.ShankPoint.Value.Y);
            refit = true;
        }

        // Both squat sides are recomputed even when only one was filled, because equalising
        // changes both fits.
        if (refit)
        {
            if (leftLeg != null && leftLeg.ShankPoint.HasValue && rightLeg != null && rightLeg.ShankPoint.HasValue && !SkipSideEqualization)
            {
                EqualizeFits(ref leftFit, leftAngle, 0, leftLeg.ShankPoint.Value.Y, ref rightFit, rightAngle, 0, rightLeg.ShankPoint.Value.Y);
            }

            ComputeSideSeries(squatExercise, ref ranges.Squat, leftLeg, leftFit, out leftKnees, out leftAnkles, useScaling, leftAngle * offsetFactor, false);
            ComputeSideSeries(squatExercise, ref ranges.Squat, rightLeg, rightFit, out rightKnees, out rightAnkles, useScaling, rightAngle * offsetFactor, false);
        }

        // leftKnees is non-null only when leftLeg has a shank point, so reading
        // leftLeg.ShankPoint.Value below holds.
        if (leftOnlyKnees == null && leftOnlyLeg != null && leftOnlyLeg.ShankPoint.HasValue && leftKnees != null)
        {
            TransferFit(ref leftFit, 0, leftLeg.ShankPoint.Value.Y, ref leftOnlyFit, leftOnlyAngle, 0, leftOnlyLeg.ShankPoint.Value.Y);
            ComputeSideSeries(leftOnlyExercise, ref ranges.SquatLeft, leftOnlyLeg, leftOnlyFit, out leftOnlyKnees, out leftOnlyAnkles, useScaling, leftOnlyAngle * offsetFactor, false);
        }

        if (rightOnlyKnees == null && rightOnlyLeg != null && rightOnlyLeg.ShankPoint.HasValue && rightKnees != null)
        {
            TransferFit(ref rightFit, 0, rightLeg.ShankPoint.Value.Y, ref rightOnlyFit, rightOnlyAngle, 0, rightOnlyLeg.ShankPoint.Value.Y);
            ComputeSideSeries(rightOnlyExercise, ref ranges.SquatRight, rightOnlyLeg, rightOnlyFit, out rightOnlyKnees, out rightOnlyAnkles, useScaling, rightOnlyAngle * offsetFactor, false);
        }
    }

    /// <summary>
    /// Replaces fits with constant ones, equal to the distance each fit gives at its side's angle,
    /// and recomputes their series. This applies to sides whose series failed, or to every side
    /// when force is true. Squat sides are re-equalised and recomputed together; single-leg sides
    /// are handled on their own.
    /// </summary>
    private static void FlatFitSides(
        ExerciseRanges ranges, ExerciseRecord squatExercise,
        LegTrackingState leftLeg, double leftAngle, ref LinearFit leftFit, ref Vector32?[] leftKnees, ref Vector32?[] leftAnkles,
        LegTrackingState rightLeg, double rightAngle, ref LinearFit rightFit, ref Vector32?[] rightKnees, ref Vector32?[] rightAnkles,
        ExerciseRecord leftOnlyExercise, LegTrackingState leftOnlyLeg, double leftOnlyAngle, ref LinearFit leftOnlyFit, ref Vector32?[] leftOnlyKnees, ref Vector32?[] leftOnlyAnkles,
        ExerciseRecord rightOnlyExercise, LegTrackingState rightOnlyLeg, double rightOnlyAngle, ref LinearFit rightOnlyFit, ref Vector32?[] rightOnlyKnees, ref Vector32?[] rightOnlyAnkles,
        bool useScaling, double offsetFactor, bool force)
    {
        bool refit = false;
        if ((leftKnees == null || force) && leftLeg != null && leftLeg.ShankPoint.HasValue)
        {
            FlattenFit(ref leftFit, leftAngle);
            refit = true;
        }

        if ((rightKnees == null || force) && rightLeg != null && rightLeg.ShankPoint.HasValue)
        {
            FlattenFit(ref rightFit, rightAngle);
            refit = true;
        }

        if (refit)
        {
            if (leftLeg != null && leftLeg.ShankPoint.HasValue && rightLeg != null && rightLeg.ShankPoint.HasValue && !SkipSideEqualization)
            {
                EqualizeFits(ref leftFit, leftAngle, 0, leftLeg.ShankPoint.Value.Y, ref rightFit, rightAngle, 0, rightLeg.ShankPoint.Value.Y);
            }

            ComputeSideSeries(squatExercise, ref ranges.Squat, leftLeg, leftFit, out leftKnees, out leftAnkles, useScaling, leftAngle * offsetFactor, false);
            ComputeSideSeries(squatExercise, ref ranges.Squat, rightLeg, rightFit, out rightKnees, out rightAnkles, useScaling, rightAngle * offsetFactor, false);
        }

        if ((leftOnlyKnees == null || force) && leftOnlyLeg != null && leftOnlyLeg.ShankPoint.HasValue)
        {
            FlattenFit(ref leftOnlyFit, leftOnlyAngle);
            ComputeSideSeries(leftOnlyExercise, ref ranges.SquatLeft, leftOnlyLeg, leftOnlyFit, out leftOnlyKnees, out leftOnlyAnkles, useScaling, leftOnlyAngle * offsetFactor, false);
        }

        if ((rightOnlyKnees == null || force) && rightOnlyLeg != null && rightOnlyLeg.ShankPoint.HasValue)
        {
            FlattenFit(ref rightOnlyFit, rightOnlyAngle);
            ComputeSideSeries(rightOnlyExercise, ref ranges.SquatRight, rightOnlyLeg, rightOnlyFit, out rightOnlyKnees, out rightOnlyAnkles, useScaling, rightOnlyAngle * offsetFactor, false);
        }
    }

    /// <summary>
    /// Works like FlatFitSides, but each refit uses FitByDistance, which measures straight-leg
    /// knee-to-shank distances. The recomputed series skip the segment ratio test.
    /// </summary>
    private static void DistanceFitSides(
        ExerciseRanges ranges, ExerciseRecord squatExercise,
        LegTrackingState leftLeg, double leftAngle, ref LinearFit leftFit, ref Vector32?[] leftKnees, ref Vector32?[] leftAnkles,
        LegTrackingState rightLeg, double rightAngle, ref LinearFit rightFit, ref Vector32?[] rightKnees, ref Vector32?[] rightAnkles,
        ExerciseRecord leftOnlyExercise, LegTrackingState leftOnlyLeg, double leftOnlyAngle, ref LinearFit leftOnlyFit, ref Vector32?[] leftOnlyKnees, ref Vector32?[] leftOnlyAnkles,
        ExerciseRecord rightOnlyExercise, LegTrackingState rightOnlyLeg, double rightOnlyAngle, ref LinearFit rightOnlyFit, ref Vector32?[] rightOnlyKnees, ref Vector32?[] rightOnlyAnkles,
        bool useScaling, double offsetFactor, bool force)
    {
        bool refit = false;
        if ((leftKnees == null || force) && leftLeg != null && leftLeg.ShankPoint.HasValue)
        {
            FitByDistance(leftLeg, ref leftFit, leftAngle);
            refit = true;
        }

        if ((rightKnees == null || force) && rightLeg != null && rightLeg.ShankPoint.HasValue)
        {
            FitByDistance(rightLeg, ref rightFit, rightAngle);
            refit = true;
        }

        if (refit)
        {
            if (leftLeg != null && leftLeg.ShankPoint.HasValue && rightLeg != null && rightLeg.ShankPoint.HasValue && !SkipSideEqualization)
            {
                EqualizeFits(ref leftFit, leftAngle, 0, leftLeg.ShankPoint.Value.Y, ref rightFit, rightAngle, 0, rightLeg.ShankPoint.Value.Y);
            }

            // Passing true skips the ratio test in FindKneePoints, so one unbalanced frame cannot
            // discard a whole refit series.
            ComputeSideSeries(squatExercise, ref ranges.Squat, leftLeg, leftFit, out leftKnees, out leftAnkles, useScaling, leftAngle * offsetFactor, true);
            ComputeSideSeries(squatExercise, ref ranges.Squat, rightLeg, rightFit, out rightKnees, out rightAnkles, useScaling, rightAngle * offsetFactor, true);
        }

        if ((leftOnlyKnees == null || force) && leftOnlyLeg != null && leftOnlyLeg.ShankPoint.HasValue)
        {
            FitByDistance(leftOnlyLeg, ref leftOnlyFit, leftOnlyAngle);
            ComputeSideSeries(leftOnlyExercise, ref ranges.SquatLeft, leftOnlyLeg, leftOnlyFit, out leftOnlyKnees, out leftOnlyAnkles, useScaling, leftOnlyAngle * offsetFactor, true);
        }

        if ((rightOnlyKnees == null || force) && rightOnlyLeg != null && rightOnlyLeg.ShankPoint.HasValue)
        {
            FitByDistance(rightOnlyLeg, ref rightOnlyFit, rightOnlyAngle);
            ComputeSideSeries(rightOnlyExercise, ref ranges.SquatRight, rightOnlyLeg, rightOnlyFit, out rightOnlyKnees, out rightOnlyAnkles, useScaling, rightOnlyAngle * offsetFactor, true);
        }
    }

    /// <summary>
    /// Averages shank height, intercept and slope over the two recordings of one leg. A recording
    /// counts only when its series is valid and it has a shank point. Example: heights 0.10 and
    /// 0.12 with intercepts 0.40 and 0.42 give 0.11 and 0.41. With no usable recording, HasAverage
    /// is false and Fit stays default.
    /// </summary>
    private static AverageAngleResult AverageShankFits(
        LegTrackingState first, LinearFit firstFit, bool firstValid,
        LegTrackingState second, LinearFit secondFit, bool secondValid)
    {
        var result = new AverageAngleResult();
        // In each triad, Shank is the shank point, KneeToShank the fit and IsGood the validity
        // flag. A null leg gives a null shank and is skipped.
        var candidates = new[]
        {
            new Triad<Vector32?, LinearFit, bool>(first?.ShankPoint, firstFit, firstValid),
            new Triad<Vector32?, LinearFit, bool>(second?.ShankPoint, secondFit, secondValid)
        };

        double heightSum = 0;
        double interceptSum = 0;
        double slopeSum = 0;
        int count = 0;
        foreach (var candidate in candidates)
        {
            if (candidate.IsGood && candidate.Shank.HasValue)
            {
                heightSum += candidate.Shank.Value.Y;
                interceptSum += candidate.KneeToShank.Intercept;
                slopeSum += candidate.KneeToShank.Slope;
                count++;
            }
        }

        if (count > 0)
        {
            result.HasAverage = true;
            result.Average = heightSum / count;
            result.Fit.Intercept = interceptSum / count;
            result.Fit.Slope = slopeSum / count;
        }
        else
        {
            result.HasAverage = false;
        }

        return result;
    }

    /// <summary>
    /// Gathers, over both recordings of a leg, frames with a knee point, an ankle-level point and a
    /// cosine not below 0.95, and takes medians of three measures. Each knee is projected onto a
    /// line that runs parallel to knee − ankle through (ankle X, shank Y, shank Z).
    /// </summary>
    private static TrajectoryStats ComputeTrajectoryStats(LegTrackingState first, LegTrackingState second, JointResult firstJoint, JointResult secondJoint)
    {
        var stats = new TrajectoryStats();
        var legs = new[]
        {
            new LegMeasurements<Vector32?, Vector32?[], Vector32?[], double[]>(first?.ShankPoint, first?.KneePoints, firstJoint?.Angles, first?.Samples),
            new LegMeasurements<Vector32?, Vector32?[], Vector32?[], double[]>(second?.ShankPoint, second?.KneePoints, secondJoint?.Angles, second?.Samples)
        };

        var lateralOffsets = new List<double>();
        var heightOffsets = new List<double>();
        var distances = new List<double>();

        foreach (var leg in legs)
        {
            if (leg.Shank.HasValue && leg.KneePoints != null && leg.AnkleReferencePoints != null && leg.CosLegAngles != null)
            {
                Vector32 shank = leg.Shank.Value;
                for (int i = 0; i < leg.KneePoints.Length; i++)
                {
                    // The negated test admits cosines of 0.95 and above, that is, near-straight
                    // legs.
                    if (leg.KneePoints[i].HasValue && leg.AnkleReferencePoints[i].HasValue && !(leg.CosLegAngles[i] < 0.95))
                    {
                        Vector32 knee = leg.KneePoints[i].Value;
                        Vector32 ankle = leg.AnkleReferencePoints[i].Value;
                        var axis = new Line3(knee - ankle, new Vector32(ankle.X, shank.Y, shank.Z));
                        Vector32 projected = axis.Project(knee);
                        // Input for SpreadOne: the distance from the ankle-level point to the
                        // projected knee.
                        distances.Add((projected - ankle).Length());
                        // Every lateral entry is 0, so SpreadTwo is the median of zeros whenever
                        // any frame qualifies.
                        lateralOffsets.Add(0);
                        // Input for SpreadThree: the depth (Z) of the shank point minus that of
                        // the projected knee.
                        heightOffsets.Add(shank.Z - projected.Z);
                    }
                }
            }
        }

        stats.SpreadOne = StatsExtensions.Median(distances);
        stats.SpreadTwo = StatsExtensions.Median(lateralOffsets);
        stats.SpreadThree = StatsExtensions.Median(heightOffsets);
        return stats;
    }

    /// <summary>
    /// Builds the per-frame tracking state of one leg and fits its knee model. An empty range gives
    /// a null leg. A failed fit still returns a leg with frames and joint types but no shank point,
    /// which later steps treat as failed. On failure fit is default and angle is 1.
    /// </summary>
    private static void TrackLeg(
        TrackingPointEvaluator evaluator,
        ExerciseRecord exercise,
        SideKind side,
        ref FrameRange range,
        out LegTrackingState leg,
        out LinearFit fit,
        out double angle)
    {
        GetSideJoints(side, out int kneeIndex, out int otherKneeIndex, out int hipIndex, out List<TrackingPointType> joints,
            out TrackingPointType kneeAnatomic, out _, out _, out _, out TrackingPointType technicalAnkle);

        if (range.IsEmpty())
        {
            leg = null;
            fit = default(LinearFit);
            angle = 1;
            return;
        }

        // Per-frame dictionaries of the side's shank, knee and hip joints, in the order
        // GetSideJoints lists them.
        List<Dictionary<TrackingPointType, TrackedValue>> frames = TrackingPointEvaluator.PivotToSamples(evaluator.GetRangeSeriesMap(joints, exercise, range, false));
        Placement primary = evaluator.GetPrimaryTransform();
        Placement secondary = evaluator.GetSecondaryTransform();
        // Scale ratio of the evaluator, which scales the profile offset in FitLegCurves.
        double scale = evaluator.GetScaleFactor() / ScoringWeights.ScoreScale;

        FitKneeCurves(exercise, ref primary, ref secondary, ref range, frames, kneeIndex, otherKneeIndex, hipIndex, joints, scale,
            out double[] cosAngles, out Vector32?[] peaks, out LineCoefficients[] lines, out double[] residuals,
            out List<Vector32>[] curveFits, out List<Vector32>[] rawPoints);

        bool found = FitKneePosition(lines, residuals, frames, joints, curveFits, cosAngles, peaks, out Vector32 shankPoint, out fit, out angle);

        leg = new LegTrackingState
        {
            Frames = frames,
            TrackingPoints = joints,
            KneeJoint = kneeAnatomic,
            AnkleJoint = technicalAnkle
        };

        if (!found)
        {
            fit = default(LinearFit);
            angle = 1;
            return;
        }

        leg.Samples = cosAngles;
        leg.KneePoints = peaks;
        leg.CurveSets = curveFits;
        leg.RawCurveSets = rawPoints;
        leg.ShankPoint = shankPoint;
    }

    /// <summary>
    /// Searches for the shank point and the distance-versus-bend model. Frames are cut from the
    /// most bent on. For each cut, the shank lines seen so far and up to three lines from the
    /// straightest frames are intersected, and angle samples of the cut's frames are collected.
    /// TryFitAngleModel keeps the best scoring model. Returns false when no frame has an angle, no
    /// straight line exists or no model was accepted.
    /// </summary>
    private static bool FitKneePosition(
        LineCoefficients[] lines,
        double[] residuals,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        List<TrackingPointType> joints,
        List<Vector32>[] curveFits,
        double[] cosAngles,
        Vector32?[] peaks,
        out Vector32 shankPoint,
        out LinearFit fit,
        out double angle)
    {
        int[] order = SortByAngle(cosAngles, out double minSin, out double maxSin);
        if (order == null)
        {
            shankPoint = default(Vector32);
            fit = default(LinearFit);
            angle = 1;
            return false;
        }

        // Shank lines of the straightest legs.
        var straightLines = new List<LineCoefficients>();
        var straightResiduals = new List<double>();
        var straightPositions = new List<int>();
        // Walks order from its end, so the straightest frames are tried first and
        // straightPositions holds descending positions.
        int position = order.Length;
        while (position-- > 0)
        {
            int frame = order[position];
            TrackedValue knee = frames[frame][joints[1]];
            // A cosine of 1.98 exceeds 0.98, so FitShankLine starts at the tracked knee height
            // here instead of a curvature peak.
            LineCoefficients line = FitShankLine(curveFits[frame], 1.98, -1, ref knee, out double residual);
            // An all-zero normal is FitShankLine's marker for no line.
            if (line.NormalY != 0 || line.NormalX != 0)
            {
                straightLines.Add(line);
                straightResiduals.Add(residual);
                straightPositions.Add(position);
                if (straightLines.Count >= 3)
                {
                    break;
                }
            }
        }

        if (straightLines.Count == 0)
        {
            shankPoint = default(Vector32);
            fit = default(LinearFit);
            angle = 1;
            return false;
        }

        double bestScore = 0;
        int bestCount = -1;
        Vector32 bestPoint = default(Vector32);
        LinearFit bestFit = default(LinearFit);
        double bestAngle = 0;
        // The model's samples must span at least a fifth of the observed sine range, with a floor
        // of 0.001. Example: sines from 0.05 to 0.65 give 0.12.
        double minSpread = 0.2 * (maxSin - minSin);
        if (minSpread < 0.001)
        {
            minSpread = 0.001;
        }

        var bentLines = new List<LineCoefficients>();
        var bentResiduals = new List<double>();
        // Starts at 10, so a cut needs at least 11 samples. It then rises with every larger sample
        // set, even when that set's fit is rejected.
        int bestSampleCount = 10;
        for (int i = 0; i < order.Length; i++)
        {
            int frame = order[i];
            LineCoefficients line = lines[frame];
            double residual = residuals[frame];
            if (line.NormalY != 0 || line.NormalX != 0)
            {
                bentLines.Add(line);
                bentResiduals.Add(residual);
            }

            // A cut ends at a frame with a peak and a real angle; cosines above 1 mark frames
            // without one.
            if (bentLines.Count != 0 && peaks[frame].HasValue && !(cosAngles[frame] > 1))
            {
                double sinHalf = Math.Sqrt(0.5 - 0.5 * cosAngles[frame]);
                // The cut's sine must lie at least minSpread below that of the most bent frame, so
                // its samples span enough bend.
                if (!(maxSin - sinHalf < minSpread))
                {
                    int straightCount = 0;
                    // Counts the straight lines whose frames come later in order than the cut, so
                    // lines already among the bent ones are not added twice.
                    while (straightCount < straightPositions.Count && i < straightPositions[straightCount])
                    {
                        straightCount++;
                    }

                    // Straight lines go first, because RobustLineIntersection treats the leading
                    // straightCount lines as protected.
                    var combinedLines = new LineCoefficients[bentLines.Count + straightCount];
                    var combinedResiduals = new double[bentLines.Count + straightCount];
                    for (int j = 0; j < straightCount; j++)
                    {
                        combinedLines[j] = straightLines[j];
                        combinedResiduals[j] = straightResiduals[j];
                    }
                    for (int j = 0; j < bentLines.Count; j++)
                    {
                        combinedLines[straightCount + j] = bentLines[j];
                        combinedResiduals[straightCount + j] = bentResiduals[j];
                    }

                    if (RobustLineIntersection(combinedLines, combinedResiduals, straightCount, out Vector32 candidate))
                    {
                        // Samples come from the frames of the cut only, order[0..i].
                        CollectAngleSamples(order, i + 1, frames, joints, cosAngles, peaks, candidate, out List<Point2D> samples);
                        if (samples.Count > bestSampleCount)
                        {
                            bestSampleCount = samples.Count;
                            if (TryFitAngleModel(samples, minSpread, ref bestScore, ref bestCount, ref bestFit, ref bestAngle))
                            {
                                bestPoint = candidate;
                            }
                        }
                    }
                }
            }
        }

        // bestCount stays −1 until TryFitAngleModel accepts a model.
        if (bestCount == -1)
        {
            shankPoint = default(Vector32);
            fit = default(LinearFit);
            angle = 1;
            return false;
        }

        shankPoint = bestPoint;
        fit = bestFit;
        angle = bestAngle;
        return true;
    }

    /// <summary>
    /// Returns the frames with a valid angle, ordered from the most bent to the straightest.
    /// </summary>
    private static int[] SortByAngle(double[] cosAngles, out double minSin, out double maxSin)
    {
        // Filled only up to count. Frames with cosines above 1, which have no angle, are left out.
        var sines = new double[cosAngles.Length];
        var indices = new int[cosAngles.Length];
        double min = 1;
        double max = 0;
        int count = 0;
        for (int i = 0; i < cosAngles.Length; i++)
        {
            double cosAngle = cosAngles[i];
            if (cosAngle <= 1)
            {
                // Sine of half the bend: cosine 1 (straight) gives 0, cosine 0 gives about 0.707,
                // and cosine −1 gives 1.
                double sinHalf = Math.Sqrt(0.5 - 0.5 * cosAngle);
                if (sinHalf < min)
                {
                    min = sinHalf;
                }
                if (sinHalf > max)
                {
                    max = sinHalf;
                }
                sines[count] = sinHalf;
                indices[count] = i;
                count++;
            }
        }

        if (count == 0)
        {
            minSin = 0;
            maxSin = 0;
            // No frame has an angle, and callers treat null as failure.
            return null;
        }

        minSin = min;
        maxSin = max;
        // Sorts the sines and their frame numbers together, and reading them backwards gives
        // descending sine. Example: cosines [0.9, 2, −0.5] give sines 0.224 and 0.866, order [2,
        // 0], minSin 0.224 and maxSin 0.866.
        Array.Sort(sines, indices, 0, count);
        var order = new int[count];
        for (int i = 0; i < count; i++)
        {
            order[i] = indices[count - 1 - i];
        }

        return order;
    }

    /// <summary>
    /// Pairs the ankle-level points of one leg with the side's anatomic ankle type. The points land
    /// in Angles and are null when the knee series is null or too sparse.
    /// </summary>
    private static JointResult ComputeJointResult(
        ExerciseRecord exercise,
        SideKind side,
        ref FrameRange range,
        ref Placement placement,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        Vector32?[] kneePoints)
    {
        GetSideJoints(side, out int kneeIndex, out _, out _, out _, out _, out TrackingPointType ankleAnatomic, out int ankleIndex, out int otherAnkleIndex, out _);
        EstimateAnkleLevelPoints(exercise, ref placement, ref range, frames, kneePoints, kneeIndex, ankleIndex, otherAnkleIndex, out Vector32?[] points);

        return new JointResult
        {
            Joint = ankleAnatomic,
            Angles = points
        };
    }

    /// <summary>
    /// For each frame with a knee point, scans the surface rows around the ankle and picks the row
    /// whose mean height is closest to 30 % of the knee height. A quadratic surface is fitted to
    /// the 21 rows around that row, and the point is where the surface is extremal across the leg
    /// at that height. Frames run in parallel, each writing only its own slot.
    /// </summary>
    private static void EstimateAnkleLevelPoints(
        ExerciseRecord exercise,
        ref Placement placement,
        ref FrameRange range,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        Vector32?[] kneePoints,
        int kneeIndex,
        int ankleIndex,
        int otherAnkleIndex,
        out Vector32?[] result)
    {
        if (kneePoints == null)
        {
            result = null;
            return;
        }

        Placement transform = placement;
        int start = range.StartFrame;
        var points = new Vector32?[frames.Count];

        Parallel.For(0, frames.Count, i =>
        {
            Vector32? knee = kneePoints[i];
            if (!knee.HasValue)
            {
                return;
            }

            // Example: a knee at Y 0.50 gives a target height of 0.15.
            double level = knee.Value.Y * 0.3;
            TrackingSession session = exercise.GetSets()[start + i];
            TileView tiles = session.GetMetricsTracker();
            Point2D kneeProjected = FrameIndexer.GetProjectedPoint(session.GetPrimaryStore(), kneeIndex);
            Point2D ankleProjected = FrameIndexer.GetProjectedPoint(session.GetPrimaryStore(), ankleIndex);
            Point2D otherAnkleProjected = FrameIndexer.GetProjectedPoint(session.GetPrimaryStore(), otherAnkleIndex);

            // The scan starts at the ankle and uses half the ankle-to-ankle column distance as the
            // window half-width. It stops at the knee row and, with equal bounds, runs 10 rows
            // past the target height in each direction.
            List<List<Vector32>> rows = ScanLegProfile(tiles, ref ankleProjected, ref otherAnkleProjected, ref kneeProjected, level, level, 10, ref transform);
            if (rows.Count == 0)
            {
                return;
            }

            int bestRow = -1;
            double bestDifference = double.MaxValue;
            // Rows within 10 of either end are skipped, so the crop below always has 10 rows on
            // each side.
            for (int row = 10; row < rows.Count - 10; row++)
            {
                if (rows[row].Count != 0)
                {
                    double difference = Math.Abs(rows[row].Average(p => p.Y) - level);
                    if (difference < bestDifference)
                    {
                        bestDifference = difference;
                        bestRow = row;
                    }
                }
            }

            if (bestRow != -1)
            {
                // Keeps rows bestRow − 10 to bestRow + 10. Without a best row, all rows are kept.
                rows.RemoveRange(bestRow + 10 + 1, rows.Count - (bestRow + 10 + 1));
                rows.RemoveRange(0, bestRow - 10);
            }

            var profile = new List<Vector32>();
            int filledRows = 0;
            foreach (List<Vector32> row in rows)
            {
                if (row.Count != 0)
                {
                    profile.AddRange(row);
                    filledRows++;
                }
            }

            // At least 5 non-empty rows and 9 points are required; ComputeQuadraticFit keeps at
            // least 9 points.
            if (filledRows >= 5 && profile.Count >= 9)
            {
                ComputeQuadraticFit(profile, 0.2, out double xx, out double xy, out double yy, out double x1, out double y1, out double c0, out _);
                double y = level;
                // Solves ∂z/∂x = 2·xx·x + xy·y + x1 = 0 at the target height. The result is
                // clamped to the points' X range, so a flat or open fit cannot place the point off
                // the leg.
                double x = -0.5 * (x1 + xy * y) / xx;
                IEnumerable<double> xs = profile.Select(p => p.X);
                double minX = xs.Min();
                if (x < minX)
                {
                    x = minX;
                }
                else
                {
                    double maxX = xs.Max();
                    if (x > maxX)
                    {
                        x = maxX;
                    }
                }

                double z = xx * x * x + xy * x * y + yy * y * y + x1 * x + y1 * y + c0;
                points[i] = new Vector32(x, y, z);
            }
        });

        // The per-frame points are rejected as a whole unless HasEnoughSamples accepts their
        // count.
        if (!HasEnoughSamples(points.Count(p => p.HasValue), frames.Count))
        {
            result = null;
            return;
        }

        result = points;
    }

    /// <summary>
    /// Maps a side to its point indices and tracking types. The right side mirrors the left: each
    /// side's "other" indices are the opposite side's own. joints is always ordered shank, knee,
    /// hip, which the uses of joints[0], [1] and [2] throughout rely on.
    /// </summary>
    private static void GetSideJoints(
        SideKind side,
        out int kneeIndex,
        out int otherKneeIndex,
        out int hipIndex,
        out List<TrackingPointType> joints,
        out TrackingPointType kneeAnatomic,
        out TrackingPointType ankleAnatomic,
        out int ankleIndex,
        out int otherAnkleIndex,
        out TrackingPointType technicalAnkle)
    {
        if (side == SideKind.Left)
        {
            kneeIndex = 13;
            otherKneeIndex = 17;
            hipIndex = 12;
            ankleIndex = 14;
            otherAnkleIndex = 18;
            joints = new List<TrackingPointType> { TrackingPointType.ShankLeftJoint, TrackingPointType.KneeLeftJoint, TrackingPointType.HipLeftJoint };
            kneeAnatomic = TrackingPointType.KneeLeftAnatomic;
            ankleAnatomic = TrackingPointType.AnkleLeftAnatomic;
            technicalAnkle = TrackingPointType.TechnicalPointAnkleLeft;
            return;
        }

        kneeIndex = 17;
        otherKneeIndex = 13;
        hipIndex = 16;
        ankleIndex = 18;
        otherAnkleIndex = 14;
        joints = new List<TrackingPointType> { TrackingPointType.ShankRightJoint, TrackingPointType.KneeRightJoint, TrackingPointType.HipRightJoint };
        kneeAnatomic = TrackingPointType.KneeRightAnatomic;
        ankleAnatomic = TrackingPointType.AnkleRightAnatomic;
        technicalAnkle = TrackingPointType.TechnicalPointAnkleRight;
    }

    /// <summary>
    /// Turns one leg's fit into per-frame knee points and anchor points. Returns nulls when the leg
    /// or its shank point is missing, or when fewer frames produced a knee than HasEnoughSamples
    /// accepts.
    /// </summary>
    private static void ComputeSideSeries(
        ExerciseRecord exercise,
        ref FrameRange range,
        LegTrackingState leg,
        LinearFit fit,
        out Vector32?[] kneePoints,
        out Vector32?[] anklePoints,
        bool useScaling,
        double offset,
        bool skipRatioCheck)
    {
        if (leg == null || !leg.ShankPoint.HasValue)
        {
            kneePoints = null;
            anklePoints = null;
            return;
        }

        kneePoints = FindKneePoints(exercise, ref range, leg.Frames, leg.TrackingPoints, leg.CurveSets, leg.ShankPoint.Value, leg.Samples, fit, useScaling, offset, skipRatioCheck, out anklePoints, out int count);
        if (!HasEnoughSamples(count, leg.Frames.Count))
        {
            kneePoints = null;
            anklePoints = null;
        }
    }

    /// <summary>
    /// Writes one leg's knee and ankle series through the secondary transform. Curve-based points
    /// are stored, with gap filling, only when this side has them and the other side succeeded.
    /// Otherwise knees come from EstimateFromDepth and ankles from EstimateFromShank. A null leg,
    /// from an empty range, stores nothing.
    /// </summary>
    private static void StoreLegResults(
        Vector32?[] kneePoints,
        Vector32?[] anklePoints,
        LegTrackingState leg,
        ExerciseRecord exercise,
        ref FrameRange range,
        TrackingPointEvaluator evaluator,
        bool useSmoothing,
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession,
        bool otherSideFound)
    {
        if (leg == null)
        {
            return;
        }

        Placement secondary = evaluator.GetSecondaryTransform();
        if (kneePoints != null && otherSideFound)
        {
            StorePoints(kneePoints, exercise, ref range, leg.KneeJoint, ref secondary, useSmoothing, trackingBySession);
            StorePoints(anklePoints, exercise, ref range, leg.AnkleJoint, ref secondary, useSmoothing, trackingBySession);
            return;
        }

        StoreValues(EstimateFromDepth(leg.Frames, leg.TrackingPoints, exercise, ref range, evaluator), exercise, ref range, leg.KneeJoint, ref secondary, trackingBySession);
        StoreValues(EstimateFromShank(leg.Frames, leg.TrackingPoints, evaluator), exercise, ref range, leg.AnkleJoint, ref secondary, trackingBySession);
    }

    /// <summary>
    /// Keeps each fit's value at its own x and pivots the fit so that its value at the anchor x
    /// plus its offset equals the mean of both sides. Example with anchors at 0: intercepts 0.40
    /// and 0.44 with offsets 0.10 and 0.08 give sums 0.50 and 0.52. The shared value is 0.51, so
    /// the new intercepts are 0.41 and 0.43.
    /// </summary>
    private static void EqualizeFits(
        ref LinearFit first, double firstX, double firstAnchorX, double firstOffset,
        ref LinearFit second, double secondX, double secondAnchorX, double secondOffset)
    {
        double firstValue = first.Intercept + firstX * first.Slope;
        double secondValue = second.Intercept + secondX * second.Slope;
        double shared = 0.5 * (first.Intercept + firstAnchorX * first.Slope + firstOffset + second.Intercept + secondAnchorX * second.Slope + secondOffset);
        first.Assign(firstX, firstValue, firstAnchorX, shared - firstOffset);
        second.Assign(secondX, secondValue, secondAnchorX, shared - secondOffset);
    }

    /// <summary>
    /// Pivots target around its value at targetX, so that its value at targetAnchorX plus
    /// targetOffset equals the source's value at sourceAnchorX plus sourceOffset. Example: a source
    /// intercept of 0.40 with offset 0.10 and a target offset of 0.12 give a target intercept of
    /// 0.38.
    /// </summary>
    private static void TransferFit(
        ref LinearFit source, double sourceAnchorX, double sourceOffset,
        ref LinearFit target, double targetX, double targetAnchorX, double targetOffset)
    {
        double targetValue = target.Intercept + targetX * target.Slope;
        double sourceValue = source.Intercept + sourceAnchorX * source.Slope + sourceOffset;
        target.Assign(targetX, targetValue, targetAnchorX, sourceValue - targetOffset);
    }

    /// <summary>
    /// Makes the fit constant at its value for angle. Example: intercept 0.30, slope 0.20 and angle
    /// 0.5 give intercept 0.40 and slope 0.
    /// </summary>
    private static void FlattenFit(ref LinearFit fit, double angle)
    {
        double value = fit.Intercept + angle * fit.Slope;
        fit.Intercept = value;
        fit.Slope = 0;
    }

    /// <summary>
    /// Re-anchors the fit so that at a sine of 0 it gives the mean knee-to-shank distance, measured
    /// in Y and Z, over the straightest frames, while keeping its value at angle. Needs ShankPoint
    /// to be set. Leaves the fit unchanged when no chosen frame has a tracked knee.
    /// </summary>
    private static void FitByDistance(LegTrackingState leg, ref LinearFit fit, double angle)
    {
        double[] sorted = leg.Samples.ToArray();
        int[] indices = Enumerable.Range(0, sorted.Length).ToArray();
        Array.Sort(sorted, indices);

        // Cosines are sorted ascending, so the tail holds the straightest frames: the last 4 from
        // 8 frames on, otherwise the upper half. Example: 10 frames keep 4, and 6 frames keep 3.
        int skip = indices.Length >= 8 ? indices.Length - 4 : indices.Length / 2;
        IEnumerable<int> selectedFrames = indices.Skip(skip);

        double distanceSum = 0;
        int count = 0;
        Vector32? shank = leg.ShankPoint;
        var shankPoint = new Point2D(shank.Value.Y, shank.Value.Z);
        TrackingPointType knee = leg.TrackingPoints[1];
        foreach (int frame in selectedFrames)
        {
            TrackedValue value = leg.Frames[frame][knee];
            if (value.IsTracked())
            {
                distanceSum += Point2D.Distance(new Point2D(value.Value.Y, value.Value.Z), shankPoint);
                count++;
            }
        }

        if (count == 0)
        {
            return;
        }

        distanceSum /= count;
        double current = fit.Intercept + angle * fit.Slope;
        // Line through (angle, current) and (0, mean distance). Example: angle 0.6, current 0.46
        // and mean 0.40 give intercept 0.40 and slope 0.1.
        fit.Assign(angle, current, 0, distanceSum);
    }

    /// <summary>
    /// Applies a leg's averaged fit to a recording that has no fit of its own. The knee series
    /// needs an average, a tracked shank and enough frames. The ankle series also needs enough
    /// ankle-level points and extrapolated ankles. Whatever fails is left null, and the frame data
    /// stay in the result for the fallbacks.
    /// </summary>
    private static LegResult ComputeLegResult(
        TrackingPointEvaluator evaluator,
        ExerciseRecord exercise,
        SideKind side,
        ref FrameRange range,
        AverageAngleResult average,
        TrajectoryStats stats,
        double shankHeight)
    {
        GetSideJoints(side, out int kneeIndex, out int otherKneeIndex, out int hipIndex, out List<TrackingPointType> joints,
            out TrackingPointType kneeAnatomic, out TrackingPointType ankleAnatomic, out int ankleIndex, out int otherAnkleIndex, out _);

        List<Dictionary<TrackingPointType, TrackedValue>> frames = TrackingPointEvaluator.PivotToSamples(evaluator.GetRangeSeriesMap(joints, exercise, range, false));
        var result = new LegResult
        {
            Dictionaries = frames,
            Points = joints,
            Joint = kneeAnatomic,
            SecondJoint = ankleAnatomic
        };

        if (!average.HasAverage)
        {
            return result;
        }

        Placement primary = evaluator.GetPrimaryTransform();
        Placement secondary = evaluator.GetSecondaryTransform();
        // Scan bounds derived from the averaged height and intercept. Example: average 0.11 and
        // intercept 0.40 give 0.44 to 0.56. Because the bounds differ, the scan runs 15 rows past
        // them.
        double lowerBound = average.Average + average.Fit.Intercept * 0.95 - 0.05;
        double upperBound = average.Average + average.Fit.Intercept + 0.05;

        FitRangeCurves(exercise, ref primary, ref secondary, ref range, frames, kneeIndex, otherKneeIndex, hipIndex, joints,
            evaluator.GetScaleFactor() / ScoringWeights.ScoreScale, lowerBound, upperBound,
            out double[] cosAngles, out List<Vector32>[] curveFits, out _);

        // The shank point takes the averaged height and the mean depth of this recording's tracked
        // shank joint.
        Vector32? shankPoint = EstimateShankPoint(frames, joints, average.Average);
        if (!shankPoint.HasValue)
        {
            return result;
        }

        // Uses the averaged fit directly, without the ratio test or outlier removal.
        Vector32?[] kneePoints = FindAverageKneePoints(evaluator, exercise, ref range, frames, joints, curveFits, shankPoint.Value, cosAngles, average, kneeAnatomic, out int kneeCount);
        if (!HasEnoughSamples(kneeCount, frames.Count))
        {
            return result;
        }

        result.Values = kneePoints;

        EstimateAnkleLevelPoints(exercise, ref primary, ref range, frames, kneePoints, kneeIndex, ankleIndex, otherAnkleIndex, out Vector32?[] ankleLevelPoints);
        if (ankleLevelPoints == null)
        {
            return result;
        }

        Vector32?[] anklePoints = ExtrapolateAnklePoints(evaluator, frames, shankHeight, stats, kneePoints, ankleLevelPoints, out int ankleCount);
        if (!HasEnoughSamples(ankleCount, frames.Count))
        {
            return result;
        }

        result.SecondValues = anklePoints;
        return result;
    }

    /// <summary>
    /// Stores the knee series of a LegResult. Curve points are stored with gap filling when present
    /// and the other side succeeded; otherwise the depth-based estimate is stored.
    /// </summary>
    private static void StoreKneeResult(
        LegResult result,
        ExerciseRecord exercise,
        ref FrameRange range,
        TrackingPointEvaluator evaluator,
        bool useSmoothing,
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession,
        bool otherSideFound)
    {
        Placement secondary = evaluator.GetSecondaryTransform();
        if (result.Values != null && otherSideFound)
        {
            StorePoints(result.Values, exercise, ref range, result.Joint, ref secondary, useSmoothing, trackingBySession);
            return;
        }

        StoreValues(EstimateFromDepth(result.Dictionaries, result.Points, exercise, ref range, evaluator), exercise, ref range, result.Joint, ref secondary, trackingBySession);
    }

    /// <summary>
    /// Ankle counterpart of StoreKneeResult, falling back to the shank offset estimate.
    /// </summary>
    private static void StoreAnkleResult(
        LegResult result,
        ExerciseRecord exercise,
        ref FrameRange range,
        TrackingPointEvaluator evaluator,
        bool useSmoothing,
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession,
        bool otherSideFound)
    {
        Placement secondary = evaluator.GetSecondaryTransform();
        if (result.SecondValues != null && otherSideFound)
        {
            StorePoints(result.SecondValues, exercise, ref range, result.SecondJoint, ref secondary, useSmoothing, trackingBySession);
            return;
        }

        StoreValues(EstimateFromShank(result.Dictionaries, result.Points, evaluator), exercise, ref range, result.SecondJoint, ref secondary, trackingBySession);
    }

    /// <summary>
    /// Runs the averaged-fit steps for one balance leg and stores both series. Passing true means
    /// each series is stored whenever it exists.
    /// </summary>
    private static void ProcessBalanceLeg(
        TrackingPointEvaluator evaluator,
        ExerciseRecord exercise,
        SideKind side,
        ref FrameRange range,
        AverageAngleResult average,
        TrajectoryStats stats,
        double shankHeight,
        bool useSmoothing,
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession)
    {
        LegResult result = ComputeLegResult(evaluator, exercise, side, ref range, average, stats, shankHeight);
        StoreKneeResult(result, exercise, ref range, evaluator, useSmoothing, trackingBySession, true);
        StoreAnkleResult(result, exercise, ref range, evaluator, useSmoothing, trackingBySession, true);
    }

    /// <summary>
    /// Fallback ankle: each tracked shank joint plus the offset weight times the scale ratio,
    /// marked Inferred. Other entries are copied as they are, and StoreValues skips them when they
    /// fail IsTracked.
    /// </summary>
    private static TrackedValue[] EstimateFromShank(
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        List<TrackingPointType> joints,
        TrackingPointEvaluator evaluator)
    {
        var values = new TrackedValue[frames.Count];
        for (int i = 0; i < frames.Count; i++)
        {
            TrackedValue value = frames[i][joints[0]];
            if (value.IsTracked())
            {
                value.Value += ScoringWeights.NeckOffsetWeight * evaluator.GetScaleFactor() / ScoringWeights.ScoreScale;
                value.Tracking = TrackingState.Inferred;
            }
            values[i] = value;
        }

        return values;
    }

    /// <summary>
    /// Chooses between robust smoothing with gap filling and plain gap filling.
    /// </summary>
    private static TrackedValue[] ToTrackedValues(Vector32?[] points, bool useSmoothing)
    {
        if (useSmoothing)
        {
            return SmoothAndInterpolate(points);
        }

        return InterpolateGaps(points);
    }

    /// <summary>
    /// Turns a sparse series into tracked values. Points present are Tracked. Leading gaps copy the
    /// first point, inner gaps are interpolated linearly and trailing gaps copy the last point, all
    /// marked Inferred. An empty input gives an empty array, and an all-null input gives entries
    /// marked NotTracked.
    /// </summary>
    private static TrackedValue[] InterpolateGaps(Vector32?[] points)
    {
        if (points.Length == 0)
        {
            return new TrackedValue[0];
        }

        var values = new TrackedValue[points.Length];
        int index = 0;
        if (!points[0].HasValue)
        {
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].HasValue)
                {
                    var first = new TrackedValue(TrackingState.Inferred, points[i].Value);
                    for (int j = 0; j < i; j++)
                    {
                        values[j] = first;
                    }
                    index = i;
                    break;
                }
            }

            // index is still 0 only when no point was found, since a found point sits at i ≥ 1.
            if (index == 0)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    values[i].Tracking = TrackingState.NotTracked;
                }
                return values;
            }
        }

        values[index] = new TrackedValue(TrackingState.Tracked, points[index].Value);
        index++;
        while (index < points.Length)
        {
            if (points[index].HasValue)
            {
                values[index] = new TrackedValue(TrackingState.Tracked, points[index].Value);
                index++;
                continue;
            }

            int next = index + 1;
            for (; next < points.Length; next++)
            {
                if (points[next].HasValue)
                {
                    break;
                }
            }

            if (next < points.Length)
            {
                Vector32 before = points[index - 1].Value;
                Vector32 after = points[next].Value;
                for (int i = index; i < next; i++)
                {
                    // Example: known points at 1 and 4 with gaps at 2 and 3 give t = 1/3 and 2/3.
                    double t = (double)(i - index + 1) / (double)(next - index + 1);
                    values[i] = new TrackedValue(TrackingState.Inferred, (1 - t) * before + t * after);
                }
                values[next] = new TrackedValue(TrackingState.Tracked, after);
                index = next + 1;
            }
            else
            {
                Vector32 last = points[index - 1].Value;
                for (int i = index; i < points.Length; i++)
                {
                    values[i] = new TrackedValue(TrackingState.Inferred, last);
                }
                break;
            }
        }

        return values;
    }

    /// <summary>
    /// Same gap filling as InterpolateGaps, but KernelSmoother runs over the series first. The
    /// states it leaves decide which entries count as present.
    /// </summary>
    private static TrackedValue[] SmoothAndInterpolate(Vector32?[] points)
    {
        if (points.Length == 0)
        {
            return new TrackedValue[0];
        }

        var smoothed = new TrackedValue[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            if (points[i].HasValue)
            {
                smoothed[i] = new TrackedValue(TrackingState.Tracked, points[i].Value);
            }
            else
            {
                smoothed[i] = new TrackedValue(TrackingState.NotTracked, Vector32.Zero);
            }
        }

        KernelSmoother.SmoothWithRobustFit(smoothed, 4, 1, 0.01, 2, 6, 0.25);

        var values = new TrackedValue[smoothed.Length];
        int index = 0;
        if (!smoothed[0].IsTracked())
        {
            for (int i = 0; i < smoothed.Length; i++)
            {
                if (smoothed[i].IsTracked())
                {
                    var first = new TrackedValue(TrackingState.Inferred, smoothed[i].Value);
                    for (int j = 0; j < i; j++)
                    {
                        values[j] = first;
                    }
                    index = i;
                    break;
                }
            }

            if (index == 0)
            {
                for (int i = 0; i < smoothed.Length; i++)
                {
                    values[i].Tracking = TrackingState.NotTracked;
                }
                return values;
            }
        }

        values[index] = smoothed[index];
        index++;
        while (index < smoothed.Length)
        {
            if (smoothed[index].IsTracked())
            {
                values[index] = smoothed[index];
                index++;
                continue;
            }

            int next = index + 1;
            for (; next < smoothed.Length; next++)
            {
                if (smoothed[next].IsTracked())
                {
                    break;
                }
            }

            if (next < smoothed.Length)
            {
                Vector32 before = smoothed[index - 1].Value;
                Vector32 after = smoothed[next].Value;
                for (int i = index; i < next; i++)
                {
                    double t = (double)(i - index + 1) / (double)(next - index + 1);
                    values[i] = new TrackedValue(TrackingState.Inferred, (1 - t) * before + t * after);
                }
                values[next] = smoothed[next];
                index = next + 1;
            }
            else
            {
                Vector32 last = smoothed[index - 1].Value;
                for (int i = index; i < smoothed.Length; i++)
                {
                    values[i] = new TrackedValue(TrackingState.Inferred, last);
                }
                break;
            }
        }

        return values;
    }

    /// <summary>
    /// Gap-fills or smooths a per-frame point series and writes it through the placement.
    /// </summary>
    private static void StorePoints(
        Vector32?[] points,
        ExerciseRecord exercise,
        ref FrameRange range,
        TrackingPointType type,
        ref Placement placement,
        bool useSmoothing,
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession)
    {
        StoreValues(ToTrackedValues(points, useSmoothing), exercise, ref range, type, ref placement, trackingBySession);
    }

    /// <summary>
    /// Writes per-frame values into the session dictionary. Value i goes to set StartFrame + i, the
    /// inner dictionary is created on first use, and an existing entry for the type is overwritten.
    /// Values failing IsTracked are skipped and leave earlier entries in place. An empty range
    /// returns before values is read, so a null array passed with an empty range is never touched.
    /// </summary>
    private static void StoreValues(
        TrackedValue[] values,
        ExerciseRecord exercise,
        ref FrameRange range,
        TrackingPointType type,
        ref Placement placement,
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingBySession)
    {
        if (range.IsEmpty())
        {
            return;
        }

        for (int i = 0; i < values.Length; i++)
        {
            TrackedValue value = values[i];
            if (value.IsTracked())
            {
                TrackingSession session = exercise.GetSets()[range.StartFrame + i];
                if (!trackingBySession.TryGetValue(session, out Dictionary<TrackingPointType, TrackedValue> points))
                {
                    points = new Dictionary<TrackingPointType, TrackedValue>();
                    trackingBySession[session] = points;
                }

                points[type] = new TrackedValue(value.Tracking, placement.Apply(value.Value));
            }
        }
    }

    /// <summary>
    /// Works per frame, in parallel. It takes the bend cosine of the hip-knee-shank joints, or 2
    /// when that cannot be measured. It scans the surface rows from the knee up to the hip row and
    /// downward, and shifts the profile of curvature peaks along its normal. When useBounds is set,
    /// it also finds the sharpest peak and a shank line below it. Each iteration writes only its
    /// own index.
    /// </summary>
    private static void FitLegCurves(
        ExerciseRecord exercise,
        ref Placement primary,
        ref Placement secondary,
        ref FrameRange range,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        int kneeIndex,
        int otherKneeIndex,
        int hipIndex,
        List<TrackingPointType> joints,
        double scale,
        bool useBounds,
        double lowerBound,
        double upperBound,
        out double[] cosAngles,
        out Vector32?[] peaks,
        out LineCoefficients[] lines,
        out double[] residuals,
        out List<Vector32>[] curveFits,
        out List<Vector32>[] rawPoints)
    {
        int count = frames.Count;
        var angles = new double[count];
        var peakPoints = new Vector32?[count];
        var shankLines = new LineCoefficients[count];
        var lineResiduals = new double[count];
        var fits = new List<Vector32>[count];
        var raws = new List<Vector32>[count];
        int start = range.StartFrame;
        Placement transform = primary;

        Parallel.For(0, count, i =>
        {
            Dictionary<TrackingPointType, TrackedValue> frame = frames[i];
            TrackedValue knee = frame[joints[1]];
            TrackedValue shank = frame[joints[0]];
            TrackedValue hip = frame[joints[2]];

            double cosAngle = 2;
            if (knee.IsTracked() && shank.IsTracked() && hip.IsTracked())
            {
                Vector32 toHip = hip.Value - knee.Value;
                Vector32 toShank = shank.Value - knee.Value;
                double lengths = toHip.Length() * toShank.Length();
                if (lengths != 0)
                {
                    // Negated, so that a straight leg gives 1 and a right-angled knee gives 0.
                    cosAngle = -Vector32.Dot(toHip, toShank) / lengths;
                }
            }
            angles[i] = cosAngle;

            TrackingSession session = exercise.GetSets()[start + i];
            Point2D kneeProjected = FrameIndexer.GetProjectedPoint(session.GetPrimaryStore(), kneeIndex);
            Point2D otherKneeProjected = FrameIndexer.GetProjectedPoint(session.GetPrimaryStore(), otherKneeIndex);
            Point2D hipProjected = FrameIndexer.GetProjectedPoint(session.GetPrimaryStore(), hipIndex);
            // Equal bounds, as FitKneeCurves passes, switch off the extra-row stop. The scan then
            // runs until three empty rows or the grid edge.
            List<List<Vector32>> rows = ScanLegProfile(session.GetMetricsTracker(), ref kneeProjected, ref otherKneeProjected, ref hipProjected,
                lowerBound, upperBound, lowerBound != upperBound ? 15 : 0, ref transform);

            double minHeight = 0;
            double maxHeight = -1;
            // Peaks must lie between half and one and a half times the knee height. Without bounds
            // or a tracked knee, the window 0 to −1 admits none, and FindCurvaturePeak returns the
            // profile with index −1.
            if (useBounds && knee.IsTracked())
            {
                minHeight = 0.5 * knee.Value.Y;
                maxHeight = 1.5 * knee.Value.Y;
            }

            FindCurvaturePeak(rows, minHeight, maxHeight, out List<Vector32> profile, out int peakIndex);
            if (profile == null)
            {
                return;
            }

            // Shift of 0.05 times the scale ratio. The peak index moves with the five points
            // dropped at each end.
            List<Vector32> shifted = OffsetAlongNormal(profile, 0.05 * scale, ref peakIndex);
            if (shifted == null)
            {
                return;
            }

            fits[i] = shifted;
            raws[i] = profile;
            if (useBounds)
            {
                LineCoefficients line = FitShankLine(shifted, cosAngle, peakIndex, ref knee, out double residual);
                // The peak point is recorded only when a peak qualified. Bent frames without a
                // peak also get the default line.
                peakPoints[i] = peakIndex != -1 ? shifted[peakIndex] : (Vector32?)null;
                shankLines[i] = line;
                lineResiduals[i] = residual;
            }
        });

        cosAngles = angles;
        peaks = peakPoints;
        lines = shankLines;
        residuals = lineResiduals;
        curveFits = fits;
        rawPoints = raws;
    }

    /// <summary>
    /// Knee-tracking variant: bounded peak search that returns peaks and shank lines, with no
    /// extra-row stop.
    /// </summary>
    private static void FitKneeCurves(
        ExerciseRecord exercise,
        ref Placement primary,
        ref Placement secondary,
        ref FrameRange range,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        int kneeIndex,
        int otherKneeIndex,
        int hipIndex,
        List<TrackingPointType> joints,
        double scale,
        out double[] cosAngles,
        out Vector32?[] peaks,
        out LineCoefficients[] lines,
        out double[] residuals,
        out List<Vector32>[] curveFits,
        out List<Vector32>[] rawPoints)
    {
        FitLegCurves(exercise, ref primary, ref secondary, ref range, frames, kneeIndex, otherKneeIndex, hipIndex, joints, scale, true, 0, 0,
            out cosAngles, out peaks, out lines, out residuals, out curveFits, out rawPoints);
    }

    /// <summary>
    /// Averaged-fit variant: the bounds set the scan stops, and no peak or line output is produced.
    /// </summary>
    private static void FitRangeCurves(
        ExerciseRecord exercise,
        ref Placement primary,
        ref Placement secondary,
        ref FrameRange range,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        int kneeIndex,
        int otherKneeIndex,
        int hipIndex,
        List<TrackingPointType> joints,
        double scale,
        double lowerBound,
        double upperBound,
        out double[] cosAngles,
        out List<Vector32>[] curveFits,
        out List<Vector32>[] rawPoints)
    {
        FitLegCurves(exercise, ref primary, ref secondary, ref range, frames, kneeIndex, otherKneeIndex, hipIndex, joints, scale, false, lowerBound, upperBound,
            out cosAngles, out _, out _, out _, out curveFits, out rawPoints);
    }

    /// <summary>
    /// Intersects the shank lines, dropping the lines that move the intersection most.
    /// </summary>
    private static bool RobustLineIntersection(LineCoefficients[] lines, double[] residuals, int protectedCount, out Vector32 point)
    {
        point = default(Vector32);
        if (lines.Length < 2)
        {
            return false;
        }

        // Residuals serve as weights, and WeightedLineIntersection squares them.
        var weights = new double[lines.Length];
        for (int i = 0; i < weights.Length; i++)
        {
            weights[i] = residuals[i];
        }

        Point2D intersection = WeightedLineIntersection(lines, weights);
        // At most a fifth of the lines may be dropped. Example: 12 lines allow 2 removals.
        int iterations = lines.Length / 5;
        int keep = protectedCount;
        for (int iteration = 0; iteration < iterations; iteration++)
        {
            int worst = -1;
            double worstShift = 0;
            var reducedLines = new LineCoefficients[lines.Length - 1];
            var reducedWeights = new double[lines.Length - 1];
            // While at most two protected lines remain, they are not candidates for removal; with
            // three, every line is.
            for (int candidate = keep <= 2 ? keep : 0; candidate < lines.Length; candidate++)
            {
                for (int j = 0; j < candidate; j++)
                {
                    reducedLines[j] = lines[j];
                    reducedWeights[j] = weights[j];
                }
                for (int j = candidate + 1; j < lines.Length; j++)
                {
                    reducedLines[j - 1] = lines[j];
                    reducedWeights[j - 1] = weights[j];
                }

                double shift = Point2D.DistanceSquared(WeightedLineIntersection(reducedLines, reducedWeights), intersection);
                if (shift > worstShift)
                {
                    worstShift = shift;
                    worst = candidate;
                }
            }

            // Stops once no single line moves the intersection by more than 0.02, whose square is
            // 0.0004.
            if (worstShift < 0.0004)
            {
                break;
            }

            var nextLines = new LineCoefficients[lines.Length - 1];
            var nextWeights = new double[lines.Length - 1];
            Array.Copy(lines, nextLines, nextLines.Length);
            Array.Copy(weights, nextWeights, nextWeights.Length);
            // The last line fills the removed slot. If the removed line was protected, the last
            // protected line fills its slot first, so protected lines stay at the front. When the
            // removed line is the last one, truncation alone removes it.
            if (worst < nextLines.Length)
            {
                if (worst + 1 < keep)
                {
                    nextLines[worst] = lines[keep - 1];
                    nextWeights[worst] = weights[keep - 1];
                    nextLines[keep - 1] = lines[lines.Length - 1];
                    nextWeights[keep - 1] = weights[lines.Length - 1];
                }
                else
                {
                    nextLines[worst] = lines[lines.Length - 1];
                    nextWeights[worst] = weights[lines.Length - 1];
                }
            }

            lines = nextLines;
            weights = nextWeights;
            if (worst < keep)
            {
                keep--;
            }

            intersection = WeightedLineIntersection(lines, weights);
        }

        // The lines lie in the (Y, Z) plane, so the intersection becomes Y and Z of a point with X
        // 0.
        point.X = 0;
        point.Y = intersection.X;
        point.Z = intersection.Y;
        return true;
    }

    /// <summary>
    /// Returns a point at the given height with the mean depth of the tracked shank joint, or null
    /// when no frame tracks it.
    /// </summary>
    private static Vector32? EstimateShankPoint(List<Dictionary<TrackingPointType, TrackedValue>> frames, List<TrackingPointType> joints, double height)
    {
        double depthSum = 0;
        int count = 0;
        foreach (Dictionary<TrackingPointType, TrackedValue> frame in frames)
        {
            TrackedValue shank = frame[joints[0]];
            if (shank.IsTracked())
            {
                depthSum += shank.Value.Z;
                count++;
            }
        }

        if (count == 0)
        {
            return default(Vector32?);
        }

        depthSum /= count;
        return new Vector32(0, height, depthSum);
    }

    /// <summary>
    /// Collects samples of (sine of half the bend, knee-to-anchor distance). They come from the
    /// first count frames in order that have a curvature peak and a cosine of at most 0.98. The
    /// anchor is the shank point moved to the frame's shank X. Frames whose thigh and shank lengths
    /// are unbalanced are skipped.
    /// </summary>
    private static void CollectAngleSamples(
        int[] order,
        int count,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        List<TrackingPointType> joints,
        double[] cosAngles,
        Vector32?[] peaks,
        Vector32 shankPoint,
        out List<Point2D> samples)
    {
        samples = new List<Point2D>();
        for (int i = 0; i < count; i++)
        {
            int frame = order[i];
            Vector32? peak = peaks[frame];
            if (!peak.HasValue)
            {
                continue;
            }

            double cosAngle = cosAngles[frame];
            if (cosAngle <= 0.98)
            {
                Dictionary<TrackingPointType, TrackedValue> values = frames[frame];
                TrackedValue shank = values[joints[0]];
                TrackedValue hip = values[joints[2]];
                var anchor = new Vector32(shank.Value.X, shankPoint.Y, shankPoint.Z);
                Vector32 knee = peak.Value;
                if (HasBalancedSegments(ref hip.Value, ref knee, ref anchor))
                {
                    Vector32 toHip = hip.Value - knee;
                    Vector32 toAnchor = anchor - knee;
                    double lengths = toHip.Length() * toAnchor.Length();
                    if (lengths != 0)
                    {
                        // Example: a knee at 90 degrees gives cosine 0 and a sine of about 0.707.
                        double cosKnee = -Vector32.Dot(toHip, toAnchor) / lengths;
                        double sinHalf = Math.Sqrt(0.5 - 0.5 * cosKnee);
                        double distance = (knee - anchor).Length();
                        samples.Add(new Point2D(sinHalf, distance));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Accepts the triple when the first-to-middle length is between 0.6 and 1.2 times the
    /// middle-to-last length. The thresholds 0.36 and 0.694 are 0.6² and (1 / 1.2)². Example:
    /// lengths 0.45 and 0.40 give a ratio of 1.125 and pass.
    /// </summary>
    private static bool HasBalancedSegments(ref Vector32 first, ref Vector32 middle, ref Vector32 last)
    {
        double upper = Vector32.DistanceSquared(ref first, ref middle);
        double lower = Vector32.DistanceSquared(ref middle, ref last);
        if (upper < 0.36 * lower || lower < 0.6944444444444444 * upper)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Ratio test used by FindKneePoints; SkipSegmentRatioCheck turns it off.
    /// </summary>
    private static bool IsSegmentRatioValid(ref Vector32 first, ref Vector32 middle, ref Vector32 last)
    {
        if (SkipSegmentRatioCheck)
        {
            return true;
        }

        return HasBalancedSegments(ref first, ref middle, ref last);
    }

    /// <summary>
    /// Fits distance = intercept + slope·sine to the samples, removes a tenth of them by weighted
    /// residual, and scores the result. The model replaces the best one only when it is the first
    /// accepted or scores lower. The sines must span at least minSpread both before and after
    /// trimming. bestAngle receives the largest sine seen before trimming.
    /// </summary>
    private static bool TryFitAngleModel(
        IReadOnlyList<Point2D> samples,
        double minSpread,
        ref double bestScore,
        ref int bestCount,
        ref LinearFit bestFit,
        ref double bestAngle)
    {
        int count = samples.Count;
        Point2D[] points = samples.ToArray();
        if (count < 2)
        {
            return false;
        }

        double minX = points[0].X;
        double maxX = minX;
        for (int i = 1; i < points.Length; i++)
        {
            double x = points[i].X;
            if (x < minX)
            {
                minX = x;
            }
            else if (x > maxX)
            {
                maxX = x;
            }
        }

        double initialMaxX = maxX;
        if (maxX - minX < minSpread)
        {
            return false;
        }

        StatsExtensions.FitLinearModel(points, out double intercept, out double slope);

        // Example: 25 samples allow 2 removals.
        int removals = count / 10;
        for (int removal = 0; removal < removals; removal++)
        {
            double largestX = points[0].X;
            for (int i = 1; i < points.Length; i++)
            {
                if (points[i].X > largestX)
                {
                    largestX = points[i].X;
                }
            }

            double worstWeight = 0;
            int worst = -1;
            for (int i = 0; i < points.Length; i++)
            {
                // Residuals are weighted toward the most bent samples. With minSpread 0.1, a
                // sample 0.2 below the largest sine counts for 1 / (1 + 4) = 0.2 of its residual.
                double weighted = 1 / (1 + (largestX - points[i].X) * 2 / minSpread) * Math.Abs(intercept + points[i].X * slope - points[i].Y);
                if (weighted > worstWeight)
                {
                    worstWeight = weighted;
                    worst = i;
                }
            }

            if (worst == -1)
            {
                break;
            }

            if (worst != points.Length - 1)
            {
                // Swap-remove: the last point takes the removed slot before the array shrinks.
                points[worst] = points[points.Length - 1];
            }

            Array.Resize(ref points, points.Length - 1);
            StatsExtensions.FitLinearModel(points, out intercept, out slope);
        }

        double lowest = points[0].X;
        double highest = lowest;
        for (int i = 1; i < points.Length; i++)
        {
            double x = points[i].X;
            if (x < lowest)
            {
                lowest = x;
            }
            else if (x > highest)
            {
                highest = x;
            }
        }

        double spread = highest - lowest;
        if (spread < minSpread)
        {
            return false;
        }

        double score = 0;
        for (int i = 0; i < points.Length; i++)
        {
            double residual = 1 / (1 + (highest - points[i].X) * 2 / minSpread) * (intercept + points[i].X * slope - points[i].Y);
            score += residual * residual;
        }
        // Divided by the original sample count and the final spread, so larger and wider sample
        // sets score lower.
        score = score / count / spread;

        if (score >= bestScore && bestCount != -1)
        {
            return false;
        }

        bestScore = score;
        bestCount = count;
        bestAngle = initialMaxX;
        if (UseConstantAngleFit)
        {
            bestFit = new LinearFit(intercept + initialMaxX * slope, 0);
        }
        else
        {
            bestFit = new LinearFit(intercept, slope);
        }

        return true;
    }

    /// <summary>
    /// Finds the knee on each frame's shifted profile using the given fit, and returns the knee
    /// points with the anchors as ankle points. When the ratio test is on, one frame failing it
    /// empties the whole result and sets count to 0. Outliers among the knees are then cleared and
    /// count is adjusted.
    /// </summary>
    private static Vector32?[] FindKneePoints(
        ExerciseRecord exercise,
        ref FrameRange range,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        List<TrackingPointType> joints,
        List<Vector32>[] curveSets,
        Vector32 shankPoint,
        double[] cosAngles,
        LinearFit fit,
        bool useScaling,
        double offset,
        bool skipRatioCheck,
        out Vector32?[] anklePoints,
        out int count)
    {
        var kneePoints = new Vector32?[frames.Count];
        var references = new Vector32?[frames.Count];
        count = 0;
        for (int i = 0; i < frames.Count; i++)
        {
            Dictionary<TrackingPointType, TrackedValue> values = frames[i];
            TrackedValue shank = values[joints[0]];
            TrackedValue hip = values[joints[2]];
            double cosAngle = cosAngles[i];
            if (!shank.IsTracked())
            {
                continue;
            }

            if (hip.IsTracked() && cosAngle <= 1)
            {
                var anchor = new Vector32(shank.Value.X, shankPoint.Y, shankPoint.Z);
                List<Vector32> curve = curveSets[i];
                if (curve != null && curve.Count > 0 && FindBendPoint(curve, ref anchor, ref hip.Value, ref fit, out Vector32 knee))
                {
                    if (skipRatioCheck || IsSegmentRatioValid(ref hip.Value, ref knee, ref anchor))
                    {
                        if (!useScaling)
                        {
                            kneePoints[i] = knee;
                        }
                        else
                        {
                            Vector32 direction = knee - anchor;
                            double length = direction.Length();
                            if (length != 0)
                            {
                                // Rescales knee − anchor to the length the fit gives at offset.
                                // Example: intercept 0.40, slope 0.10 and offset 0.5 give 0.45.
                                direction *= (fit.Intercept + offset * fit.Slope) / length;
                            }
                            kneePoints[i] = anchor + direction;
                        }

                        // Anchors are not passed through RemoveOutliers, so an anchor may remain
                        // where its knee was cleared.
                        references[i] = anchor;
                        count++;
                    }
                    else
                    {
                        count = 0;
                        anklePoints = new Vector32?[frames.Count];
                        return new Vector32?[frames.Count];
                    }
                }
            }
        }

        count = RemoveOutliers(kneePoints, count);
        anklePoints = references;
        return kneePoints;
    }

    /// <summary>
    /// Clears the points that are further than 0.1 from the median of their neighbours.
    /// </summary>
    private static int RemoveOutliers(Vector32?[] points, int count)
    {
        // Series shorter than 7 frames are returned unchanged.
        if (points.Length >= 7)
        {
            var original = new Vector32?[points.Length];
            // Medians are taken from this copy, so clearing a point does not change the windows of
            // later points.
            Array.Copy(points, original, original.Length);
            var xs = new double[7];
            var ys = new double[7];
            var zs = new double[7];
            for (int i = 0; i < original.Length; i++)
            {
                if (!original[i].HasValue)
                {
                    continue;
                }

                int from;
                int to;
                // Window of up to three neighbours on each side, shortened at the ends. The point
                // itself is included.
                if (i < 3)
                {
                    from = 0;
                    to = i + 3;
                }
                else if (i + 3 >= original.Length)
                {
                    from = i - 3;
                    to = original.Length;
                }
                else
                {
                    from = i - 3;
                    to = i + 4;
                }

                int n = 0;
                for (int j = from; j < to; j++)
                {
                    Vector32? neighbour = original[j];
                    if (neighbour.HasValue)
                    {
                        xs[n] = neighbour.Value.X;
                        ys[n] = neighbour.Value.Y;
                        zs[n] = neighbour.Value.Z;
                        n++;
                    }
                }

                // Medians are taken per component, the upper one for even counts, and at least 3
                // valid points are needed. Example: X values 0.10, 0.12 and 0.40 give a median of
                // 0.12. A point more than 0.1 from the median is cleared.
                if (n >= 3)
                {
                    Array.Sort(xs, 0, n);
                    Array.Sort(ys, 0, n);
                    Array.Sort(zs, 0, n);
                    int middle = n / 2;
                    var median = new Vector32(xs[middle], ys[middle], zs[middle]);
                    if (Vector32.Distance(original[i].Value, median) > 0.1)
                    {
                        points[i] = default(Vector32?);
                        count--;
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Averages the valid depth cells around a projected point and returns their world position.
    /// </summary>
    public static Vector32? SampleDepthAt(TileView tiles, Point2D center, int halfWidth, int halfHeight, ref Placement placement)
    {
        // The centre is rounded and made relative to the tile view's origin.
        int column = RoundToInt(center.X) - tiles.Left;
        int row = RoundToInt(center.Y) - tiles.Top;

        // The window is clipped to the view, and a window lying fully outside returns null.
        // Example: half sizes of 2 give at most 5×5 cells.
        int left = column - halfWidth;
        int right = column + halfWidth;
        if (left < 0)
        {
            left = 0;
        }
        if (right >= tiles.GetWidth())
        {
            right = tiles.GetWidth() - 1;
        }
        if (right < left)
        {
            return default(Vector32?);
        }

        int top = row - halfHeight;
        int bottom = row + halfHeight;
        if (top < 0)
        {
            top = 0;
        }
        if (bottom >= tiles.Height)
        {
            bottom = tiles.Height - 1;
        }
        if (bottom < top)
        {
            return default(Vector32?);
        }

        FixedValue[] cells = tiles.GetTiles();
        Vector32 sum = default(Vector32);
        int count = 0;
        for (int y = top; y <= bottom; y++)
        {
            int offset = y * tiles.GetWidth();
            for (int x = left; x <= right; x++)
            {
                FixedValue cell = cells[offset + x];
                if (cell.IsValid)
                {
                    // Each valid cell is turned into a 3D point by the view's source; invalid
                    // cells are skipped.
                    sum += tiles.GetSource().GetRay(tiles.Left + x, tiles.Top + y, cell);
                    count++;
                }
            }
        }

        if (count == 0)
        {
            return default(Vector32?);
        }

        // The mean point goes through the placement; with no valid cell the method returns null.
        return placement.Apply(sum / (double)count);
    }

    /// <summary>
    /// Fallback knee: each tracked knee joint is pushed back along Z by its distance to the surface
    /// sampled in a 5×5 window at its projected position. The drop weight times the scale ratio is
    /// added, and the result is marked Inferred. Without surface data the joint is only re-marked
    /// Inferred. Returns null for an empty range, and throws when joints[1] is neither knee joint.
    /// </summary>
    private static TrackedValue[] EstimateFromDepth(
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        List<TrackingPointType> joints,
        ExerciseRecord exercise,
        ref FrameRange range,
        TrackingPointEvaluator evaluator)
    {
        if (range.IsEmpty())
        {
            return null;
        }

        TrackingPointType knee = joints[1];
        int kneeIndex;
        if (knee == TrackingPointType.KneeLeftJoint)
        {
            kneeIndex = 13;
        }
        else if (knee == TrackingPointType.KneeRightJoint)
        {
            kneeIndex = 17;
        }
        else
        {
            throw new Exception(StringTable.Resolve(1922774536));
        }

        // Sessions of the range; entry i of frames matches sessions[i].
        var sessions = new TrackingSession[range.EndFrame - range.StartFrame];
        for (int i = 0; i < range.EndFrame - range.StartFrame; i++)
        {
            sessions[i] = exercise.GetSets()[i + range.StartFrame];
        }

        var values = new TrackedValue[frames.Count];
        for (int i = 0; i < frames.Count; i++)
        {
            TrackedValue tracked = frames[i][knee];
            TrackedValue value = tracked;
            TrackingSession session = sessions[i];
            TileView tiles = session.GetMetricsTracker();
            if (tracked.IsTracked())
            {
                Point2D projected = FrameIndexer.GetProjectedPoint(session.GetPrimaryStore(), kneeIndex);
                Placement primary = evaluator.GetPrimaryTransform();
                Vector32? surface = SampleDepthAt(tiles, projected, 2, 2, ref primary);
                if (surface.HasValue)
                {
                    var depthOffset = new Vector32(0, 0, (surface.Value - tracked.Value).Length());
                    value = new TrackedValue(TrackingState.Inferred,
                        tracked.Value + depthOffset + ScoringWeights.LargeDropWeight * evaluator.GetScaleFactor() / ScoringWeights.ScoreScale);
                }
                else
                {
                    value.Tracking = TrackingState.Inferred;
                }
            }
            values[i] = value;
        }

        return values;
    }

    /// <summary>
    /// Applies an averaged fit to each frame with a tracked shank, a tracked hip and a real angle,
    /// and returns the knee points with their count.
    /// </summary>
    private static Vector32?[] FindAverageKneePoints(
        TrackingPointEvaluator evaluator,
        ExerciseRecord exercise,
        ref FrameRange range,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        List<TrackingPointType> joints,
        List<Vector32>[] curveSets,
        Vector32 shankPoint,
        double[] cosAngles,
        AverageAngleResult average,
        TrackingPointType kneeJoint,
        out int count)
    {
        LinearFit fit = average.Fit;
        var points = new Vector32?[frames.Count];
        count = 0;
        for (int i = 0; i < frames.Count; i++)
        {
            Dictionary<TrackingPointType, TrackedValue> values = frames[i];
            TrackedValue shank = values[joints[0]];
            TrackedValue hip = values[joints[2]];
            double cosAngle = cosAngles[i];
            if (shank.IsTracked() && hip.IsTracked() && cosAngle <= 1)
            {
                var anchor = new Vector32(shank.Value.X, shankPoint.Y, shankPoint.Z);
                List<Vector32> curve = curveSets[i];
                if (curve != null && curve.Count > 0 && FindBendPoint(curve, ref anchor, ref hip.Value, ref fit, out Vector32 knee))
                {
                    points[i] = knee;
                    count++;
                }
            }
        }

        return points;
    }

    /// <summary>
    /// Extends the knee-to-ankle-level direction beyond the ankle-level point by SpreadThree. It
    /// then adds SpreadTwo to X and SpreadThree to Z, sets Y to the shared shank height and adds
    /// the scaled offset weight. Frames without both points stay null.
    /// </summary>
    private static Vector32?[] ExtrapolateAnklePoints(
        TrackingPointEvaluator evaluator,
        List<Dictionary<TrackingPointType, TrackedValue>> frames,
        double shankHeight,
        TrajectoryStats stats,
        Vector32?[] kneePoints,
        Vector32?[] ankleLevelPoints,
        out int count)
    {
        var result = new Vector32?[frames.Count];
        count = 0;
        for (int i = 0; i < frames.Count; i++)
        {
            Vector32? knee = kneePoints[i];
            if (knee.HasValue && ankleLevelPoints[i].HasValue)
            {
                Vector32 level = ankleLevelPoints[i].Value;
                Vector32 direction = level - knee.Value;
                Vector32 extended = level + direction * stats.SpreadThree / direction.Length();
                Vector32 ankle = default(Vector32);
                ankle.X = extended.X + stats.SpreadTwo;
                ankle.Y = shankHeight;
                ankle.Z = extended.Z + stats.SpreadThree;
                ankle += ScoringWeights.TrunkOffsetWeight * evaluator.GetScaleFactor() / ScoringWeights.ScoreScale;
                result[i] = ankle;
                count++;
            }
        }

        return result;
    }

    /// <summary>
    /// Offsets a profile sideways in the (Y, Z) plane by distance. An 11-point window gives each
    /// point its local direction through ComputeEllipseAxes. Five points are dropped at each end,
    /// so a profile of 10 or fewer points yields an empty list and a peak index of −1.
    /// </summary>
    private static List<Vector32> OffsetAlongNormal(List<Vector32> points, double distance, ref int peakIndex)
    {
        if (points == null)
        {
            return null;
        }

        var shifted = new List<Vector32>();
        var window = new Point2D[11];
        for (int i = 5; i < points.Count - 5; i++)
        {
            for (int j = -5; j <= 5; j++)
            {
                Vector32 neighbour = points[i + j];
                window[5 + j] = new Point2D(neighbour.Y, neighbour.Z);
            }

            StatsExtensions.ComputeEllipseAxes(window, out double firstAxis, out double secondAxis, out _, out _, out _);
            // The sign is normalised so that secondAxis is never positive, which keeps every
            // point's shift on the same side.
            if (secondAxis > 0)
            {
                firstAxis = -firstAxis;
                secondAxis = -secondAxis;
            }

            if (secondAxis != 0 || firstAxis != 0)
            {
                double factor = distance / Math.Sqrt(secondAxis * secondAxis + firstAxis * firstAxis);
                secondAxis *= factor;
                firstAxis *= factor;
            }

            Vector32 point = points[i];
            // Moves each point by (−firstAxis, +secondAxis) in (Y, Z), the same −nx·u + ny·v
            // normal form that FitShankLine uses.
            shifted.Add(new Vector32(point.X, point.Y - firstAxis, point.Z + secondAxis));
        }

        // Example: 30 points give 20, and a peak at 12 moves to 7. A peak at 3 becomes −1.
        peakIndex -= 5;
        if (peakIndex < 0 || shifted.Count == 0)
        {
            peakIndex = -1;
        }
        else if (peakIndex >= shifted.Count)
        {
            peakIndex = shifted.Count - 1;
        }

        return shifted;
    }

    /// <summary>
    /// Finds the knee on a profile. Starting from the point nearest the anchor, it walks back along
    /// the curve to the first point at least as far from the anchor as the fit expects for that
    /// point's bend. It then walks forward to where the curve turns toward the anchor. When no such
    /// place exists it returns false, with curve[0] or the nearest point.
    /// </summary>
    private static bool FindBendPoint(IReadOnlyList<Vector32> curve, ref Vector32 anchor, ref Vector32 hip, ref LinearFit fit, out Vector32 bend)
    {
        if (curve.Count == 0)
        {
            bend = anchor;
            return false;
        }

        var distances = new double[curve.Count];
        for (int i = 0; i < curve.Count; i++)
        {
            distances[i] = (curve[i] - anchor).LengthSquared();
        }

        int nearest = StatsExtensions.IndexOfMin(distances);
        int index = nearest;
        while (index-- > 0)
        {
            Vector32 point = curve[index];
            Vector32 toHip = hip - point;
            Vector32 toAnchor = anchor - point;
            double lengths = toHip.Length() * toAnchor.Length();
            if (lengths == 0)
            {
                continue;
            }

            double cosAngle = -Vector32.Dot(toHip, toAnchor) / lengths;
            double sinHalf = Math.Sqrt(0.5 - 0.5 * cosAngle);
            // Expected knee-to-anchor distance for this bend; points nearer than this still belong
            // to the shank.
            double expected = fit.Intercept + fit.Slope * sinHalf;
            double distanceSquared = distances[index];
            if (distanceSquared < expected * expected)
            {
                continue;
            }

            int current = index;
            double firstCos = 0;
            bool found = false;
            do
            {
                int next = current + 1;
                // Skips near-duplicate points, closer than 0.01, so the step direction is defined.
                while ((curve[next] - curve[current]).LengthSquared() < 0.0001 && next + 1 < curve.Count)
                {
                    next++;
                }

                Vector32 fromAnchor = curve[current] - anchor;
                double radius = fromAnchor.Length();
                if (radius == 0)
                {
                    bend = curve[0];
                    return false;
                }

                Vector32 step = curve[current] - curve[next];
                Vector32 cross = Vector32.Cross(step, fromAnchor);
                // A negative X component of the cross product counts as an immediate turn.
                if (cross.X < 0)
                {
                    found = true;
                    break;
                }

                double along = Vector32.Dot(step, fromAnchor) / radius;
                double aside = cross.Length() / radius;
                double cosTurn = along / Math.Sqrt(along * along + aside * aside);
                // Stops where the step is within about 30 degrees of the radial direction (cosine
                // 0.866).
                if (cosTurn >= 0.866)
                {
                    found = true;
                    break;
                }

                if (current == index)
                {
                    firstCos = cosTurn;
                }
                current++;
            } while (current + 1 < curve.Count);

            if (!found)
            {
                bend = curve[0];
                return false;
            }

            if (index == current)
            {
                double t = 0;
                double outer = Math.Sqrt(distanceSquared);
                double inner = Math.Sqrt(distances[index + 1]);
                if (inner < outer)
                {
                    // Interpolates to where the distance equals the expected one. Example:
                    // distances 0.50 and 0.44 with 0.46 expected give t ≈ 0.667.
                    t = (outer - expected) / (outer - inner);
                }

                if (t > 0)
                {
                    bend = curve[index] * (1 - t) + curve[index + 1] * t;
                }
                else
                {
                    bend = curve[index];
                }
            }
            else if (firstCos <= 0.5)
            {
                bend = curve[current];
            }
            else
            {
                // Blends between the two points as firstCos rises from 0.5 to 0.866. Example: a
                // firstCos of 0.683 gives a weight of 0.5, the midpoint.
                double weight = (firstCos - 0.5) / 0.366;
                bend = weight * curve[index] + (1 - weight) * curve[current];
            }

            return true;
        }

        bend = curve[nearest];
        return false;
    }

    /// <summary>
    /// Computes the weighted least-squares point for lines −NormalX·x + NormalY·y = Offset, each
    /// weighted by its weight squared. The 2×2 normal equations are solved by Cramer's rule.
    /// Parallel lines make the determinant 0, and the result is then infinite or NaN.
    /// </summary>
    private static Point2D WeightedLineIntersection(IReadOnlyList<LineCoefficients> lines, IReadOnlyList<double> weights)
    {
        double sxx = 0;
        double sxy = 0;
        double syy = 0;
        double sxo = 0;
        double syo = 0;
        for (int i = 0; i < lines.Count; i++)
        {
            double weight = weights[i];
            weight *= weight;
            LineCoefficients line = lines[i];
            sxx += weight * line.NormalX * line.NormalX;
            sxy -= weight * line.NormalY * line.NormalX;
            syy += weight * line.NormalY * line.NormalY;
            sxo -= weight * line.NormalX * line.Offset;
            syo += weight * line.NormalY * line.Offset;
        }

        double determinant = sxx * syy - sxy * sxy;
        double x = (syy * sxo - sxy * syo) / determinant;
        double y = (-sxy * sxo + sxx * syo) / determinant;
        return new Point2D(x, y);
    }

    /// <summary>
    /// Rounds halves up: 2.5 gives 3 and −2.5 gives −2.
    /// </summary>
    private static int RoundToInt(double value)
    {
        return (int)Math.Floor(value + 0.5);
    }

    /// <summary>
    /// Rounds an image position to a cell relative to the view's origin.
    /// </summary>
    private static GridPoint ToGridPoint(TileView tiles, ref Point2D point)
    {
        return new GridPoint(RoundToInt(point.X) - tiles.Left, RoundToInt(point.Y) - tiles.Top);
    }

    /// <summary>
    /// Collects the surface points row by row above and below the start point.
    /// </summary>
    private static List<List<Vector32>> ScanLegProfile(
        TileView tiles,
        ref Point2D start,
        ref Point2D reference,
        ref Point2D limit,
        double lowerBound,
        double upperBound,
        int extraRows,
        ref Placement placement)
    {
        // Rows are collected going up from the start row to the limit row, then going down to the
        // bottom of the grid. They are returned in row order, with empty lists marking skipped
        // rows, so a list index tracks row distance.
        Size3 grid = tiles.GetCellGrid();
        FixedValue[] cells = tiles.GetTiles();
        GridPoint startCell = ToGridPoint(tiles, ref start);
        GridPoint referenceCell = ToGridPoint(tiles, ref reference);
        GridPoint limitCell = ToGridPoint(tiles, ref limit);
        // Initial window half-width: half the column distance to the reference. Example: columns
        // 100 and 130 give 15.
        int halfWidth = Math.Abs(referenceCell.X - startCell.X) / 2;

        var rows = new List<List<Vector32>>();
        // The upward scan never goes above the limit's row or above row 0.
        int topRow = 0;
        if (limitCell.Y > topRow)
        {
            topRow = limitCell.Y;
        }
        int height = grid.Height;

        int center = startCell.X;
        int left = center - halfWidth;
        int right = center + halfWidth;
        var upperRows = new List<List<Vector32>>();
        int gap = 0;
        int remaining = 0;
        int row = startCell.Y;
        // Starts one row above the start row; the downward loop covers the start row itself.
        while (row-- > topRow)
        {
            List<Vector32> points = ScanRow(tiles, cells, ref grid, row, center, 200, 2, ref placement, left, right, out int first, out int end, out List<int> columns);
            int width = end - first;
            int expected = right - left;
            if (width != 0)
            {
                bool follow = true;
                // A row wider than the window by more than a third plus 3 columns is cut back to
                // the window and does not move it. Example: a window of 30 allows up to 43
                // columns.
                if (expected != 0 && width > expected + expected / 3 + 3)
                {
                    var inside = new List<Vector32>();
                    for (int k = 0; k < points.Count; k++)
                    {
                        int column = columns[k];
                        if (column >= left && column < right)
                        {
                            inside.Add(points[k]);
                        }
                    }
                    points = inside;
                    follow = false;
                }

                if (points.Count != 0)
                {
                    // Placeholders for skipped rows are inserted only when a later row has points,
                    // so no empty rows trail.
                    for (; gap > 0; gap--)
                    {
                        upperRows.Add(new List<Vector32>());
                    }
                    upperRows.Add(points);
                }
                else
                {
                    gap++;
                }

                // The window follows the leg: the next row is searched around this row's extent.
                if (follow)
                {
                    left = first;
                    right = end;
                    center = (first + end) / 2;
                }
            }
            else
            {
                gap++;
                // Three successive rows with no surface end the scan in this direction.
                if (gap >= 3)
                {
                    break;
                }
            }

            // Once a row's mean height passes the bound, exactly extraRows further rows are
            // scanned before stopping.
            if (extraRows != 0)
            {
                if (remaining != 0)
                {
                    if (--remaining > 0)
                    {
                        continue;
                    }
                    break;
                }

                if (width != 0 && points.Count != 0)
                {
                    if (points.Average(p => p.Y) > upperBound)
                    {
                        remaining = extraRows;
                    }
                }
            }
        }

        // Upper rows were collected bottom-up, so they are added in reverse to keep row order.
        int index = upperRows.Count;
        while (index-- > 0)
        {
            rows.Add(upperRows[index]);
        }

        center = startCell.X;
        left = center - halfWidth;
        right = center + halfWidth;
        gap = 0;
        remaining = 0;
        for (row = startCell.Y; row < height; row++)
        {
            List<Vector32> points = ScanRow(tiles, cells, ref grid, row, center, 200, 2, ref placement, left, right, out int first, out int end, out List<int> columns);
            int width = end - first;
            int expected = right - left;
            if (width != 0)
            {
                bool follow = true;
                if (expected != 0 && width > expected + expected / 3 + 3)
                {
                    var inside = new List<Vector32>();
                    for (int k = 0; k < points.Count; k++)
                    {
                        int column = columns[k];
                        if (column >= left && column < right)
                        {
                            inside.Add(points[k]);
                        }
                    }
                    points = inside;
                    follow = false;
                }

                if (points.Count != 0)
                {
                    for (; gap > 0; gap--)
                    {
                        rows.Add(new List<Vector32>());
                    }
                    rows.Add(points);
                }
                else
                {
                    gap++;
                }

                if (follow)
                {
                    left = first;
                    right = end;
                    center = (first + end) / 2;
                }
            }
            else
            {
                gap++;
                if (gap >= 3)
                {
                    break;
                }
            }

            if (extraRows != 0 && points.Count != 0)
            {
                if (remaining != 0)
                {
                    if (--remaining > 0)
                    {
                        continue;
                    }
                    break;
                }

                if (width != 0 && points.Count != 0)
                {
                    if (points.Average(p => p.Y) < lowerBound)
                    {
                        remaining = extraRows;
                    }
                }
            }
        }

        return rows;
    }

    /// <summary>
    /// Slides a 21-row window down the rows and fits a quadratic surface to each window with enough
    /// points. At the window's mean height it takes the point where depth is extremal across the
    /// leg. These points form the returned profile, and the peak index picks the most sharply
    /// curved qualifying one, or −1.
    /// </summary>
    private static void FindCurvaturePeak(
        IReadOnlyList<IReadOnlyList<Vector32>> rows,
        double minHeight,
        double maxHeight,
        out List<Vector32> profile,
        out int peakIndex)
    {
        var peaks = new List<Vector32>();
        var conics = new List<ConicCoefficients>();
        for (int i = 10; i < rows.Count - 10; i++)
        {
            var neighbourhood = new List<Vector32>();
            int filledRows = 0;
            for (int j = i - 10; j <= i + 10; j++)
            {
                IReadOnlyList<Vector32> row = rows[j];
                if (row.Count != 0)
                {
                    for (int k = 0; k < row.Count; k++)
                    {
                        neighbourhood.Add(row[k]);
                    }
                    filledRows++;
                }
            }

            // Same minimum as in EstimateAnkleLevelPoints: 5 non-empty rows and 9 points.
            if (filledRows >= 5 && neighbourhood.Count >= 9)
            {
                ComputeQuadraticFit(neighbourhood, 0.2, out double xx, out double xy, out double yy, out double x1, out double y1, out double c0, out _);
                double y = neighbourhood.Average(p => p.Y);
                double x = -0.5 * (x1 + xy * y) / xx;
                IEnumerable<double> xs = neighbourhood.Select(p => p.X);
                double minX = xs.Min();
                if (x < minX)
                {
                    x = minX;
                }
                else
                {
                    double maxX = xs.Max();
                    if (x > maxX)
                    {
                        x = maxX;
                    }
                }

                double z = xx * x * x + xy * x * y + yy * y * y + x1 * x + y1 * y + c0;
                peaks.Add(new Vector32(x, y, z));
                conics.Add(new ConicCoefficients(xx, xy, yy, x1, y1, c0));
            }
        }

        if (peaks.Count != 0)
        {
            int best = -1;
            double bestCurvature = 0;
            for (int i = 0; i < conics.Count; i++)
            {
                ConicCoefficients conic = conics[i];
                Vector32 peak = peaks[i];
                // A negative A with A·C − B² > 0 makes the quadratic part negative definite, so
                // the fitted surface has a maximum. The peak must also lie within the height
                // bounds.
                if (peak.Y >= minHeight && peak.Y <= maxHeight && conic.CoefA < 0 && conic.CoefA * conic.CoefC - conic.CoefB * conic.CoefB > 0)
                {
                    double gradient = 2 * conic.CoefC * peak.Y + conic.CoefB * peak.X + conic.CoefE;
                    // Curvature of the fit along Y at the peak.
                    double curvature = conic.CoefC / Math.Pow(1 + gradient * gradient, 1.5);

                    int from = i - 5;
                    int to = i + 5;
                    if (from < 0)
                    {
                        from = 0;
                    }
                    if (to >= peaks.Count)
                    {
                        to = peaks.Count - 1;
                    }

                    // With at least 6 neighbouring peaks, the curvature is also taken along the
                    // local direction of the profile, and the larger value is kept. A peak must
                    // therefore be sharply curved in both directions.
                    if (to - from + 1 >= 6)
                    {
                        StatsExtensions.ComputeEllipseAxes(peaks.GetRange(from, to - from + 1).Select(p => new Point2D(p.X, p.Y)),
                            out double dx, out double dy, out _, out _, out _);
                        if (dx == 0 && dy == 0)
                        {
                            dx = 1;
                            dy = 0;
                        }
                        else
                        {
                            double norm = Math.Sqrt(dx * dx + dy * dy);
                            dx /= norm;
                            dy /= norm;
                        }

                        double directionalGradient = 2 * conic.CoefA * peak.X * dy + conic.CoefB * (peak.X * dx + peak.Y * dy) + 2 * conic.CoefC * peak.Y * dx + conic.CoefD * dy + conic.CoefE * dx;
                        double directionalCurvature = (conic.CoefA * dy * dy + conic.CoefB * dx * dy + conic.CoefC * dx * dx) / Math.Pow(1 + directionalGradient * directionalGradient, 1.5);
                        if (directionalCurvature > curvature)
                        {
                            curvature = directionalCurvature;
                        }
                    }

                    // bestCurvature starts at 0, so only negative curvature can win, and the most
                    // negative is kept.
                    if (curvature < bestCurvature)
                    {
                        bestCurvature = curvature;
                        best = i;
                    }
                }
            }

            profile = peaks;
            peakIndex = best;
            return;
        }

        profile = null;
        peakIndex = -1;
    }

    /// <summary>
    /// Fits a line in the (Y, Z) plane to the curve points below the knee. Bent frames start at the
    /// curvature peak; near-straight ones, with a cosine above 0.98, start at the first point not
    /// above the tracked knee. Points are taken downward until the height falls below a third of
    /// the start height. The default, all-zero line marks failure.
    /// </summary>
    private static LineCoefficients FitShankLine(List<Vector32> curve, double cosAngle, int peakIndex, ref TrackedValue knee, out double residual)
    {
        if (curve == null || curve.Count == 0)
        {
            residual = 0;
            return default(LineCoefficients);
        }

        int start;
        double minHeight;
        if (cosAngle <= 0.98)
        {
            if (peakIndex == -1)
            {
                residual = 0;
                return default(LineCoefficients);
            }

            start = peakIndex;
            // Example: a peak at Y 0.45 takes points down to 0.15.
            minHeight = curve[peakIndex].Y / 3;
        }
        else
        {
            if (!knee.IsTracked())
            {
                residual = 0;
                return default(LineCoefficients);
            }

            double kneeHeight = knee.Value.Y;
            for (start = 0; start < curve.Count; start++)
            {
                if (curve[start].Y <= kneeHeight)
                {
                    break;
                }
            }

            if (start == curve.Count)
            {
                residual = 0;
                return default(LineCoefficients);
            }

            minHeight = kneeHeight / 3;
        }

        var points = new List<Point2D>();
        for (int i = 0; i < curve.Count - start; i++)
        {
            Vector32 point = curve[start + i];
            if (point.Y < minHeight)
            {
                break;
            }
            points.Add(new Point2D(point.Y, point.Z));
        }

        StatsExtensions.ComputeEllipseAxes(points, out double axisX, out double axisY, out double offset, out double variance, out _);
        if (axisX == 0 && axisY == 0)
        {
            residual = 0;
            return default(LineCoefficients);
        }

        double norm = 1 / Math.Sqrt(axisX * axisX + axisY * axisY);
        double normalX = axisX * norm;
        double normalY = axisY * norm;
        double lineOffset = offset * norm;
        foreach (Point2D point in points)
        {
            // Any point more than 0.1 from the unit-normal line rejects the fit.
            if (Math.Abs(-normalX * point.X + normalY * point.Y - lineOffset) > 0.1)
            {
                residual = 0;
                return default(LineCoefficients);
            }
        }

        // The residual is the square root of the variance reported by ComputeEllipseAxes.
        residual = Math.Sqrt(variance);
        return new LineCoefficients
        {
            NormalY = normalY,
            NormalX = normalX,
            Offset = lineOffset
        };
    }

    /// <summary>
    /// Walks a grid row to both sides of the center and returns the connected surface points.
    /// </summary>
    private static List<Vector32> ScanRow(
        TileView tiles,
        FixedValue[] cells,
        ref Size3 grid,
        int row,
        int center,
        int maxSteps,
        int maxGaps,
        ref Placement placement,
        int left,
        int right,
        out int first,
        out int end,
        out List<int> columns)
    {
        // Walks left from the centre, then right, tolerating up to maxGaps invalid cells or jumps
        // of more than 0.1 in world space. The gap count resets on each accepted cell, and jumps
        // are measured from the last accepted point. Only the right walk adds the centre cell, so
        // it appears once.
        var points = new List<Vector32>();
        var indices = new List<int>();
        if (!grid.Contains(center, row))
        {
            first = -1;
            end = -1;
            columns = indices;
            return points;
        }

        var cell = new GridPoint(0, row);
        int gaps = 0;
        bool hasPrevious = false;
        Vector32 previous = default(Vector32);
        for (int step = 0; step < maxSteps; step++)
        {
            cell.X = center - step;
            if (cell.X < 0)
            {
                break;
            }

            FixedValue value = cells[grid.ToIndex(cell)];
            if (!value.IsValid)
            {
                gaps++;
                if (gaps <= maxGaps)
                {
                    continue;
                }
                break;
            }

            Vector32 world = tiles.GetSource().GetRay(cell.X + tiles.Left, cell.Y + tiles.Top, value);
            if (hasPrevious && (world - previous).Length() > 0.1)
            {
                gaps++;
                if (gaps <= maxGaps)
                {
                    continue;
                }
                break;
            }

            previous = world;
            hasPrevious = true;
            gaps = 0;
            if (step != 0)
            {
                points.Add(placement.Apply(world));
                indices.Add(cell.X);
            }
        }

        // Reversed so the row runs left to right, with the centre at index leftCount.
        points.Reverse();
        indices.Reverse();
        gaps = 0;
        hasPrevious = false;
        int leftCount = points.Count;
        for (int step = 0; step < maxSteps; step++)
        {
            cell.X = center + step;
            if (cell.X >= grid.GetWidth())
            {
                break;
            }

            FixedValue value = cells[grid.ToIndex(cell)];
            if (!value.IsValid)
            {
                gaps++;
                if (gaps <= maxGaps)
                {
                    continue;
                }
                break;
            }

            Vector32 world = tiles.GetSource().GetRay(cell.X + tiles.Left, cell.Y + tiles.Top, value);
            if (hasPrevious && (world - previous).Length() > 0.1)
            {
                gaps++;
                if (gaps <= maxGaps)
                {
                    continue;
                }
                break;
            }

            previous = world;
            hasPrevious = true;
            gaps = 0;
            points.Add(placement.Apply(world));
            indices.Add(cell.X);
        }

        if (points.Count == 0)
        {
            first = -1;
            end = -1;
            columns = indices;
            return points;
        }

        points.Reverse();
        indices.Reverse();
        // The left edge is searched on the reversed list, starting near the centre. The index
        // found is converted back into the number of points to drop from the left.
        int trimStart = points.Count - FindEdgeIndex(points, indices, points.Count - leftCount, -1, left, right - left);
        points.Reverse();
        indices.Reverse();
        int trimEnd = FindEdgeIndex(points, indices, leftCount, 1, right, right - left);
        points.RemoveRange(trimEnd, points.Count - trimEnd);
        indices.RemoveRange(trimEnd, indices.Count - trimEnd);
        points.RemoveRange(0, trimStart);
        indices.RemoveRange(0, trimStart);

        if (points.Count == 0)
        {
            first = -1;
            end = -1;
            columns = indices;
            return points;
        }

        first = indices[0];
        // end is exclusive: one past the last kept column.
        end = indices[indices.Count - 1] + 1;
        columns = indices;
        return points;
    }

    /// <summary>
    /// Scans outward from start for the sharpest fold in a row's profile. It compares the arm back
    /// toward the centre with the arm ahead, each spanning at least 5 columns. Returns the index
    /// where the kept part ends, or the list length when there is no fold or start is at the end.
    /// </summary>
    private static int FindEdgeIndex(List<Vector32> points, List<int> columns, int start, int direction, int expectedEdge, int expectedWidth)
    {
        // Example: an expected width of 30 gives a tolerance of 6 columns.
        int tolerance = (int)Math.Round(expectedWidth * 0.2);
        double bestCos = -2;
        int best = -1;
        if (start >= points.Count - 1)
        {
            return points.Count;
        }

        int current = start;
        int currentColumn = columns[current];
        int back = current;
        int backColumn = columns[back];
        while (back != 0)
        {
            back--;
            backColumn = columns[back];
            if (direction * (currentColumn - backColumn) >= 5)
            {
                break;
            }
        }

        if (back == 0)
        {
            for (; current < points.Count - 1; current++)
            {
                currentColumn = columns[current];
                if (direction * (currentColumn - backColumn) >= 5)
                {
                    break;
                }
            }
        }

        int stride = 1;
        while (current < points.Count - 1)
        {
            currentColumn = columns[current];
            while (direction * (currentColumn - columns[back + 1]) >= 5)
            {
                back++;
            }
            backColumn = columns[back];

            int pivot = current;
            int pivotColumn = currentColumn;
            // Alternates the pivot between current and current + 1, while current advances on
            // every other pass.
            if (stride == 0)
            {
                pivot = current + 1;
                pivotColumn = columns[pivot];
                stride = 1;
            }
            else
            {
                stride = 0;
            }

            int ahead = pivot + 1;
            int aheadColumn = pivotColumn;
            for (; ahead < points.Count; ahead++)
            {
                aheadColumn = columns[ahead];
                if (direction * (aheadColumn - pivotColumn) >= 5)
                {
                    break;
                }
            }

            if (ahead == points.Count)
            {
                if (direction * (aheadColumn - pivotColumn) < 3)
                {
                    break;
                }
                ahead--;
            }

            Vector32 backPoint = points[back];
            Vector32 currentPoint = points[current];
            Vector32 pivotPoint = points[pivot];
            Vector32 aheadPoint = points[ahead];
            if (back + 1 < current - 1)
            {
                backPoint += points[back + 1];
                backPoint *= 0.5;
                currentPoint += points[current - 1];
                currentPoint *= 0.5;
            }
            if (pivot + 1 < ahead - 1)
            {
                pivotPoint += points[pivot + 1];
                pivotPoint *= 0.5;
                aheadPoint += points[ahead - 1];
                aheadPoint *= 0.5;
            }

            double threshold = 0;
            // Near the expected edge, within tolerance on both sides of the pivot, a fold of at
            // least 60 degrees suffices instead of 90.
            if (expectedEdge != -1 && tolerance != 0 && (currentColumn - expectedEdge) * direction <= tolerance && (expectedEdge - pivotColumn) * direction <= tolerance)
            {
                threshold = -0.5;
            }

            Vector32 before = backPoint - currentPoint;
            Vector32 after = aheadPoint - pivotPoint;
            double cosTurn = Vector32.Dot(before, after) / Math.Sqrt(before.LengthSquared() * after.LengthSquared());
            // A larger cosine means the arms point more alike, which is a sharper fold. The cross
            // test keeps only folds that bend one way for the scan direction. The scan ends at the
            // first non-fold after a fold.
            if (cosTurn >= threshold && Vector32.Cross(before, after).Y * direction >= 0)
            {
                if (cosTurn > bestCos)
                {
                    bestCos = cosTurn;
                    best = pivot;
                }
            }
            else if (best != -1)
            {
                break;
            }

            current += stride;
        }

        if (best == -1)
        {
            return points.Count;
        }

        // The edge falls at best when the step to it skips a column, otherwise just after it.
        if (direction * (columns[best] - columns[best - 1]) > 1)
        {
            return best;
        }

        return best + 1;
    }

    /// <summary>
    /// Fits z = a*x^2 + b*x*y + c*y^2 + d*x + e*y + f to the points closest to the centroid,
    /// refining the fit on the points with the smallest residuals.
    /// </summary>
    public static void ComputeQuadraticFit(
        IReadOnlyList<Vector32> points,
        double trimRatio,
        out double coefXX,
        out double coefXY,
        out double coefYY,
        out double coefX,
        out double coefY,
        out double coefConstant,
        out Vector32[] inliers)
    {
        Vector32 centroid = StatsExtensions.Centroid(points);
        var distances = new double[points.Count];
        var order = new int[points.Count];
        int index = 0;
        foreach (Vector32 point in points)
        {
            distances[index] = (point - centroid).LengthSquared();
            order[index] = index;
            index++;
        }

        Array.Sort(distances, order);

        // Keeps the points nearest the centroid, dropping the trimRatio share but keeping at least
        // 9. Example: 50 points with trimRatio 0.2 keep 40.
        int keep = points.Count - (int)Math.Round(points.Count * trimRatio);
        if (keep < 9)
        {
            keep = 9;
        }
        if (keep > points.Count)
        {
            keep = points.Count;
        }

        var nearest = new Vector32[keep];
        for (int i = 0; i < keep; i++)
        {
            nearest[i] = points[order[i]];
        }

        ComputeQuadricCoefficients(nearest, out double fitXX, out double fitXY, out double fitYY, out double fitX, out double fitY, out double fitConstant);

        // Refits three times on the points with the smallest residuals from the previous fit.
        // Example: 40 kept points refit on 32. With 9 or fewer kept points, the first fit stands.
        int inlierCount = nearest.Length - (int)Math.Round(nearest.Length * trimRatio);
        if (inlierCount < 9)
        {
            inlierCount = 9;
        }

        if (inlierCount < nearest.Length)
        {
            inliers = null;
            var residuals = new double[nearest.Length];
            var residualOrder = new int[nearest.Length];
            for (int iteration = 0; iteration < 3; iteration++)
            {
                for (int i = 0; i < nearest.Length; i++)
                {
                    Vector32 point = nearest[i];
                    double x = point.X;
                    double y = point.Y;
                    double z = fitXX * x * x + fitXY * x * y + fitYY * y * y + fitX * x + fitY * y + fitConstant;
                    residuals[i] = Math.Abs(z - point.Z);
                    residualOrder[i] = i;
                }

                Array.Sort(residuals, residualOrder);
                var best = new Vector32[inlierCount];
                for (int i = 0; i < inlierCount; i++)
                {
                    best[i] = nearest[residualOrder[i]];
                }

                ComputeQuadricCoefficients(best, out fitXX, out fitXY, out fitYY, out fitX, out fitY, out fitConstant);
                inliers = best;
            }
        }
        else
        {
            inliers = nearest;
        }

        coefXX = fitXX;
        coefXY = fitXY;
        coefYY = fitYY;
        coefX = fitX;
        coefY = fitY;
        coefConstant = fitConstant;
    }

    /// <summary>
    /// Least squares fit of z = a*x^2 + b*x*y + c*y^2 + d*x + e*y + f on normalised coordinates.
    /// </summary>
    public static void ComputeQuadricCoefficients(
        Vector32[] points,
        out double coefXX,
        out double coefXY,
        out double coefYY,
        out double coefX,
        out double coefY,
        out double coefConstant)
    {
        // An empty input gives all-zero coefficients.
        if (points.Length == 0)
        {
            coefXX = 0;
            coefXY = 0;
            coefYY = 0;
            coefX = 0;
            coefY = 0;
            coefConstant = 0;
            return;
        }

        double meanX = 0;
        double meanXX = 0;
        double meanY = 0;
        double meanYY = 0;
        double meanZ = 0;
        double meanZZ = 0;
        foreach (Vector32 point in points)
        {
            meanX += point.X;
            meanXX += point.X * point.X;
            meanY += point.Y;
            meanYY += point.Y * point.Y;
            meanZ += point.Z;
            meanZZ += point.Z * point.Z;
        }

        meanX /= points.Length;
        meanXX /= points.Length;
        meanY /= points.Length;
        meanYY /= points.Length;
        meanZ /= points.Length;
        meanZZ /= points.Length;

        // x, y and z are centred and scaled to unit deviation, which conditions the normal
        // equations. When every z is 0, the z scale stays 1.
        double scaleX = 1 / Math.Sqrt(meanXX - meanX * meanX);
        double scaleY = 1 / Math.Sqrt(meanYY - meanY * meanY);
        double deviationZ = meanZZ != 0 ? Math.Sqrt(meanZZ - meanZ * meanZ) : 1;
        double scaleZ = 1 / deviationZ;

        double sxx = 0, sxy = 0, syy = 0;
        double sxxx = 0, sxxy = 0, sxyy = 0, syyy = 0;
        double sxxxx = 0, sxxxy = 0, sxxyy = 0, sxyyy = 0, syyyy = 0;
        double sxz = 0, syz = 0, sxxz = 0, sxyz = 0, syyz = 0;
        foreach (Vector32 point in points)
        {
            double x = scaleX * (point.X - meanX);
            double y = scaleY * (point.Y - meanY);
            double z = scaleZ * (point.Z - meanZ);
            double xx = x * x;
            double yy = y * y;
            double xy = x * y;

            sxx += xx;
            sxy += xy;
            syy += yy;
            sxxx += xx * x;
            sxxy += xx * y;
            sxyy += x * yy;
            syyy += yy * y;
            sxxxx += xx * xx;
            sxxxy += xx * xy;
            sxxyy += xx * yy;
            sxyyy += xy * yy;
            syyyy += yy * yy;
            sxz += x * z;
            syz += y * z;
            sxxz += xx * z;
            sxyz += xy * z;
            syyz += yy * z;
        }

        // Normal equations for the basis 1, x, y, x², xy, y². Entries holding Σx or Σy are zero
        // after centring, and so is Σz on the right side.
        var matrix = new DenseMatrix(6, 6);
        matrix[0, 0] = points.Length;
        matrix[0, 1] = 0;
        matrix[0, 2] = 0;
        matrix[0, 3] = sxx;
        matrix[0, 4] = sxy;
        matrix[0, 5] = syy;
        matrix[1, 0] = 0;
        matrix[1, 1] = sxx;
        matrix[1, 2] = sxy;
        matrix[1, 3] = sxxx;
        matrix[1, 4] = sxxy;
        matrix[1, 5] = sxyy;
        matrix[2, 0] = 0;
        matrix[2, 1] = sxy;
        matrix[2, 2] = syy;
        matrix[2, 3] = sxxy;
        matrix[2, 4] = sxyy;
        matrix[2, 5] = syyy;
        matrix[3, 0] = sxx;
        matrix[3, 1] = sxxx;
        matrix[3, 2] = sxxy;
        matrix[3, 3] = sxxxx;
        matrix[3, 4] = sxxxy;
        matrix[3, 5] = sxxyy;
        matrix[4, 0] = sxy;
        matrix[4, 1] = sxxy;
        matrix[4, 2] = sxyy;
        matrix[4, 3] = sxxxy;
        matrix[4, 4] = sxxyy;
        matrix[4, 5] = sxyyy;
        matrix[5, 0] = syy;
        matrix[5, 1] = sxyy;
        matrix[5, 2] = syyy;
        matrix[5, 3] = sxxyy;
        matrix[5, 4] = sxyyy;
        matrix[5, 5] = syyyy;

        var rightSide = new DoubleVector(6);
        rightSide[0] = 0;
        rightSide[1] = sxz;
        rightSide[2] = syz;
        rightSide[3] = sxxz;
        rightSide[4] = sxyz;
        rightSide[5] = syyz;

        // Solved through the matrix inverse, then mapped back to the original units.
        DoubleVector solution = matrix.Inverse() * rightSide;

        double quadX = solution[3] * scaleX * scaleX;
        double quadXY = solution[4] * scaleX * scaleY;
        double quadY = solution[5] * scaleY * scaleY;
        double linearX = solution[1] * scaleX;
        double linearY = solution[2] * scaleY;

        coefConstant = deviationZ * (scaleZ * meanZ + solution[0] + quadX * meanX * meanX + quadXY * meanX * meanY + quadY * meanY * meanY - linearX * meanX - linearY * meanY);
        coefX = deviationZ * (linearX - 2 * quadX * meanX - quadXY * meanY);
        coefY = deviationZ * (linearY - 2 * quadY * meanY - quadXY * meanX);
        coefXX = deviationZ * quadX;
        coefXY = deviationZ * quadXY;
        coefYY = deviationZ * quadY;
    }

    /// <summary>
    /// Selects the indices and joint set in GetSideJoints.
    /// </summary>
    private enum SideKind
    {
        Left,
        Right
    }

    /// <summary>
    /// Read only through ScalingModeSetting.
    /// </summary>
    private enum ScalingMode
    {
        None,
        Offset,
        Scaled
    }

    /// <summary>
    /// Line −NormalX·u + NormalY·v = Offset in the (Y, Z) plane, with a unit normal. All zero is
    /// the no-line marker.
    /// </summary>
    private struct LineCoefficients
    {
        public double NormalX;
        public double NormalY;
        public double Offset;
    }

    /// <summary>
    /// Angles holds the per-frame points from EstimateAnkleLevelPoints for the Joint type.
    /// </summary>
    private sealed class JointResult
    {
        public TrackingPointType Joint;
        public Vector32?[] Angles;
    }

    /// <summary>
    /// Per-leg data from TrackLeg. Samples holds the bend cosines, KneePoints the curvature peaks,
    /// and CurveSets and RawCurveSets the shifted and raw profiles. ShankPoint is null when the fit
    /// failed, and every step that uses the fit checks it first.
    /// </summary>
    private sealed class LegTrackingState
    {
        public List<Dictionary<TrackingPointType, TrackedValue>> Frames;
        public List<TrackingPointType> TrackingPoints;
        public double[] Samples;
        public Vector32?[] KneePoints;
        public List<Vector32>[] CurveSets;
        public List<Vector32>[] RawCurveSets;
        public Vector32? ShankPoint;
        public TrackingPointType KneeJoint;
        public TrackingPointType AnkleJoint;
    }

    /// <summary>
    /// Averaged shank height and fit from AverageShankFits. Average and Fit are meaningful only
    /// when HasAverage is set.
    /// </summary>
    private sealed class AverageAngleResult
    {
        public bool HasAverage;
        public double Average;
        public LinearFit Fit;
    }

    /// <summary>
    /// Values holds the knee points for Joint and SecondValues the ankle points for SecondJoint.
    /// Either is null when its step failed.
    /// </summary>
    private sealed class LegResult
    {
        public List<Dictionary<TrackingPointType, TrackedValue>> Dictionaries;
        public List<TrackingPointType> Points;
        public TrackingPointType Joint;
        public Vector32?[] Values;
        public TrackingPointType SecondJoint;
        public Vector32?[] SecondValues;
    }

    /// <summary>
    /// A, B, C, D, E and F are the x², xy, y², x, y and constant coefficients, as FindCurvaturePeak
    /// fills them.
    /// </summary>
    private struct ConicCoefficients
    {
        public double CoefA;
        public double CoefB;
        public double CoefC;
        public double CoefD;
        public double CoefE;
        public double CoefF;

        public ConicCoefficients(double coefA, double coefB, double coefC, double coefD, double coefE, double coefF)
        {
            CoefA = coefA;
            CoefB = coefB;
            CoefC = coefC;
            CoefD = coefD;
            CoefE = coefE;
            CoefF = coefF;
        }
    }

    /// <summary>
    /// Intercept + Slope·s is the expected knee-to-anchor distance for a bend sine s.
    /// </summary>
    private struct LinearFit
    {
        public double Intercept;
        public double Slope;

        public LinearFit(double intercept, double slope)
        {
            Intercept = intercept;
            Slope = slope;
        }

        /// <summary>
        /// Sets the line through (x1, y1) and (x2, y2).
        /// </summary>
        public void Assign(double x1, double y1, double x2, double y2)
        {
            // Example: (0.6, 0.46) and (0, 0.40) give intercept 0.40 and slope 0.1. Equal x values
            // divide by zero.
            Intercept = (y1 * x2 - y2 * x1) / (x2 - x1);
            Slope = (y2 - y1) / (x2 - x1);
        }
    }

    /// <summary>
    /// Medians from ComputeTrajectoryStats: SpreadOne is the projected knee distance, SpreadTwo the
    /// lateral offset and SpreadThree the Z offset.
    /// </summary>
    private sealed class TrajectoryStats
    {
        public double SpreadOne;
        public double SpreadTwo;
        public double SpreadThree;
    }
}
