/*
 * Builds the standing face-view posture report for ExerciseId.StandStillFaceView. Each measure is
 * a field, built from a PostureConfig point, pair or angle factory. The constructor registers the
 * fields in three AddRecords batches, together with ComputedValue records. Each ComputedValue
 * reads the Value of other fields and is given those same fields as its dependencies. ApplySession
 * stores the subject's weight, which the weight-normalized record needs; until a weight is present
 * that record yields 0.
 */
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;

public sealed class PostureAnalyzer2 : ExerciseReportBase
{
    /// <summary>
    /// Built in the constructor from the exercise id and the frame range, and registered first in
    /// the first batch through GetPipeline.
    /// </summary>
    readonly ExerciseDefinition definition;

    /// <summary>
    /// Stays null until ApplySession finds a subject with a weight. While it is null,
    /// ComputeNormalizedDeviation returns null and its registered record reports 0.
    /// </summary>
    double? subjectWeight;

    /// <summary>
    /// Field initializers run before the constructor body, so every measure below already exists
    /// when the constructor lists it in AddRecords.
    /// </summary>
    readonly LazyValue<double> headTop = new ExerciseSource<double>(StringTable.Resolve(1922776613), (ExerciseTrackingBase)PostureConfig.CreateBasePoint(TrackingPointType.HeadTopAnatomic));
    readonly LazyValue<double> hipsMiddle = new ExerciseSource<double>(StringTable.Resolve(1922776587), (ExerciseTrackingBase)PostureConfig.CreateBasePoint(TrackingPointType.HipsMiddleAnatomic));

    readonly LazyValue<double> centerOfMass = new ExerciseSource<double>(StringTable.Resolve(1922776683), (ExerciseTrackingBase)PostureConfig.CreateFlaggedPoint(TrackingPointType.CenterOfMass));

    /// <summary>
    /// Unlike the LazyValue sources, these tolerance values take a flagged point with no extra
    /// numeric argument.
    /// </summary>
    readonly ToleranceValue headTopPoint = new ToleranceValue(StringTable.Resolve(1922776762), PostureConfig.CreateFlaggedPoint(TrackingPointType.HeadTopAnatomic));
    readonly ToleranceValue hipsMiddlePoint = new ToleranceValue(StringTable.Resolve(1922776721), PostureConfig.CreateFlaggedPoint(TrackingPointType.HipsMiddleAnatomic));

    readonly LazyValue<double> shouldersMiddle = new ExerciseSource<double>(StringTable.Resolve(1922776802), (ExerciseTrackingBase)PostureConfig.CreateFlaggedPoint(TrackingPointType.ShouldersMiddleAnatomic));

    /// <summary>
    /// Left/right level checks use backward pairs (right point first). Segment tilts use inverted
    /// pairs (lower point first). Every check here gets the same constant as its third argument.
    /// </summary>
    readonly AngleTolerance hipLevel = new AngleTolerance(StringTable.Resolve(1922761006), PostureConfig.CreateBackwardPair(TrackingPointType.HipRightAnatomic, TrackingPointType.HipLeftAnatomic), 0.08726646259971647);
    readonly AngleTolerance torsoAlignment = new AngleTolerance(StringTable.Resolve(1922760977), PostureConfig.CreateInvertedPair(TrackingPointType.HipsMiddleAnatomic, TrackingPointType.ShouldersMiddleAnatomic), 0.08726646259971647);
    readonly AngleTolerance shoulderLevel = new AngleTolerance(StringTable.Resolve(1922761066), PostureConfig.CreateBackwardPair(TrackingPointType.ShoulderRightSurface, TrackingPointType.ShoulderLeftSurface), 0.08726646259971647);
    readonly AngleTolerance leftThighTilt = new AngleTolerance(StringTable.Resolve(1922761032), PostureConfig.CreateInvertedPair(TrackingPointType.KneeLeftAnatomic, TrackingPointType.HipLeftAnatomic), 0.08726646259971647);
    readonly AngleTolerance thighAlignment = new AngleTolerance(StringTable.Resolve(1922761127), PostureConfig.CreateInvertedPair(TrackingPointType.KneesMiddleAnatomic, TrackingPointType.HipsMiddleAnatomic), 0.08726646259971647);
    readonly AngleTolerance rightThighTilt = new AngleTolerance(StringTable.Resolve(1922761092), PostureConfig.CreateInvertedPair(TrackingPointType.KneeRightAnatomic, TrackingPointType.HipRightAnatomic), 0.08726646259971647);
    readonly AngleTolerance leftShinTilt = new AngleTolerance(StringTable.Resolve(1922761186), PostureConfig.CreateInvertedPair(TrackingPointType.AnkleLeftAnatomic, TrackingPointType.KneeLeftAnatomic), 0.08726646259971647);
    readonly AngleTolerance shinAlignment = new AngleTolerance(StringTable.Resolve(1922761152), PostureConfig.CreateInvertedPair(TrackingPointType.AnklesMiddleAnatomic, TrackingPointType.KneesMiddleAnatomic), 0.08726646259971647);
    readonly AngleTolerance rightShinTilt = new AngleTolerance(StringTable.Resolve(1922760732), PostureConfig.CreateInvertedPair(TrackingPointType.AnkleRightAnatomic, TrackingPointType.KneeRightAnatomic), 0.08726646259971647);
    readonly AngleTolerance neckAlignment = new AngleTolerance(StringTable.Resolve(1922760825), PostureConfig.CreateInvertedPair(TrackingPointType.ShouldersMiddleAnatomic, TrackingPointType.HeadTopAnatomic), 0.08726646259971647);

    /// <summary>
    /// These use offset points for the same landmarks that appear above as base or flagged points.
    /// </summary>
    readonly LazyValue<double> centerOfMassHeight = new ExerciseSource<double>(StringTable.Resolve(1922760795), (ExerciseTrackingBase)PostureConfig.CreateOffsetPoint(TrackingPointType.CenterOfMass));
    readonly ToleranceValue headTopHeight = new ToleranceValue(StringTable.Resolve(1922760874), PostureConfig.CreateOffsetPoint(TrackingPointType.HeadTopAnatomic));
    readonly LazyValue<double> hipsMiddleHeight = new ExerciseSource<double>(StringTable.Resolve(1922760833), (ExerciseTrackingBase)PostureConfig.CreateOffsetPoint(TrackingPointType.HipsMiddleAnatomic));
    readonly LazyValue<double> shouldersMiddleHeight = new ExerciseSource<double>(StringTable.Resolve(1922760914), (ExerciseTrackingBase)PostureConfig.CreateOffsetPoint(TrackingPointType.ShouldersMiddleAnatomic));

    /// <summary>
    /// Same point pairs as the inverted-pair tilts above, but built with CreateJointPair. The
    /// offset records below read these, not the tilts.
    /// </summary>
    readonly AngleTolerance leftThighAngle = new AngleTolerance(StringTable.Resolve(1922761502), PostureConfig.CreateJointPair(TrackingPointType.KneeLeftAnatomic, TrackingPointType.HipLeftAnatomic), 0.08726646259971647);
    readonly AngleTolerance thighMidAngle = new AngleTolerance(StringTable.Resolve(1922761598), PostureConfig.CreateJointPair(TrackingPointType.KneesMiddleAnatomic, TrackingPointType.HipsMiddleAnatomic), 0.08726646259971647);
    readonly AngleTolerance rightThighAngle = new AngleTolerance(StringTable.Resolve(1922761564), PostureConfig.CreateJointPair(TrackingPointType.KneeRightAnatomic, TrackingPointType.HipRightAnatomic), 0.08726646259971647);
    readonly AngleTolerance hipsShouldersAngle = new AngleTolerance(StringTable.Resolve(1922761659), PostureConfig.CreateJointPair(TrackingPointType.HipsMiddleAnatomic, TrackingPointType.ShouldersMiddleAnatomic), 0.08726646259971647);
    readonly AngleTolerance leftAnkleAngle = new AngleTolerance(StringTable.Resolve(1922761627), PostureConfig.CreateJointPair(TrackingPointType.AnkleLeftAnatomic, TrackingPointType.KneeLeftAnatomic), 0.08726646259971647);
    readonly AngleTolerance rightAnkleAngle = new AngleTolerance(StringTable.Resolve(1922761722), PostureConfig.CreateJointPair(TrackingPointType.AnkleRightAnatomic, TrackingPointType.KneeRightAnatomic), 0.08726646259971647);
    readonly AngleTolerance ankleKneeAngle = new AngleTolerance(StringTable.Resolve(1922761688), PostureConfig.CreateJointPair(TrackingPointType.AnklesMiddleAnatomic, TrackingPointType.KneesMiddleAnatomic), 0.08726646259971647);
    readonly AngleTolerance neckSpanAngle = new AngleTolerance(StringTable.Resolve(1922761269), PostureConfig.CreateJointPair(TrackingPointType.ShouldersMiddleAnatomic, TrackingPointType.HeadTopAnatomic), 0.08726646259971647);

    /// <summary>
    /// Built from PostureConfig.Defaults rather than a point factory, and also read by
    /// ComputeTotalDeviation.
    /// </summary>
    readonly LazyValue<double> standingHeight = new ExerciseSource<double>(StringTable.Resolve(1922821051), (ExerciseTrackingBase)PostureConfig.Defaults);

    /// <summary>
    /// Four-point definitions that set the hip pair or the shoulder pair against the ankle pair.
    /// They are registered only in the second batch.
    /// </summary>
    readonly AngleTolerance lowerBodyStance = new AngleTolerance(StringTable.Resolve(1922761246), PostureConfig.CreateAngleDefinition(TrackingPointType.HipRightAnatomic, TrackingPointType.HipLeftAnatomic, TrackingPointType.AnkleRightAnatomic, TrackingPointType.AnkleLeftAnatomic), 0.08726646259971647);
    readonly AngleTolerance shoulderStance = new AngleTolerance(StringTable.Resolve(1922761222), PostureConfig.CreateAngleDefinition(TrackingPointType.ShoulderRightAnatomic, TrackingPointType.ShoulderLeftAnatomic, TrackingPointType.AnkleRightAnatomic, TrackingPointType.AnkleLeftAnatomic), 0.08726646259971647);

    /// <summary>
    /// These three are tied to StandStillFaceView; the bool passed to CreateDirection is the only
    /// difference between forwardLean and sideLean. They form the third batch.
    /// </summary>
    readonly ExerciseSource<double> faceViewScore = new ExerciseSource<double>(StringTable.Resolve(1922771709), (ExerciseTrackingBase)PostureConfig.CreateFootSpec(ExerciseId.StandStillFaceView));
    readonly AngleTolerance forwardLean = new AngleTolerance(StringTable.Resolve(1922771949), PostureConfig.CreateDirection(ExerciseId.StandStillFaceView, false), 0.08726646259971647);
    readonly AngleTolerance sideLean = new AngleTolerance(StringTable.Resolve(1922771922), PostureConfig.CreateDirection(ExerciseId.StandStillFaceView, true), 0.08726646259971647);

    /// <summary>
    /// The range is passed by ref to ExerciseDefinition first and then to AddMeasurement, in that
    /// order.
    /// </summary>
    public PostureAnalyzer2(ref FrameRange range)
        : base(ExerciseId.StandStillFaceView, StringTable.Resolve(1922761321))
    {
        definition = new ExerciseDefinition(GetExerciseId(), ref range);
        AddMeasurement(ref range);
        // The first batch registers the point sources and single-measure checks, then four offset
        // records. Each offset record receives the two checks its delegate subtracts.
        AddRecords(new List<ExerciseBase>
        {
            GetPipeline(),
            GetHeadTopValue(),
            GetHipsMiddleValue(),
            GetCenterOfMassValue(),
            GetHeadTopPoint(),
            GetHipsMiddlePoint(),
            GetShouldersMiddleValue(),
            GetCenterOfMassHeight(),
            GetHeadTopHeight(),
            GetHipsMiddleHeight(),
            GetShouldersMiddleHeight(),
            GetNeckSpanAngle(),
            GetHipLevelCheck(),
            GetTorsoAlignmentCheck(),
            GetShoulderLevelCheck(),
            GetLeftThighTilt(),
            GetThighAlignment(),
            GetRightThighTilt(),
            GetLeftShinTilt(),
            GetShinAlignment(),
            GetRightShinTilt(),
            GetNeckAlignmentCheck(),
            GetLeftThighAngle(),
            GetThighMidAngle(),
            GetRightThighAngle(),
            GetHipsShouldersAngle(),
            GetLeftAnkleAngle(),
            GetRightAnkleAngle(),
            GetAnkleKneeAngle(),
            GetStandingHeight(),
            new ComputedValue<double>(StringTable.Resolve(1922761304), () => {
                // Neck alignment minus torso alignment; its dependencies are exactly these two
                // checks.
                return ComputeNeckTorsoOffset();
            }, GetNeckAlignmentCheck(), GetTorsoAlignmentCheck()),
            new ComputedValue<double>(StringTable.Resolve(1922761401), GetShoulderNeckOffset, GetNeckSpanAngle(), GetHipsShouldersAngle()),
            new ComputedValue<double>(StringTable.Resolve(1922761367), GetTorsoHipOffset, GetTorsoAlignmentCheck(), GetHipLevelCheck()),
            new ComputedValue<double>(StringTable.Resolve(1922761468), () => {
                // Despite the method name, this subtracts the thigh mid angle from the
                // hips-shoulders angle, which matches the dependencies listed after it.
                return ComputeHeadNeckOffset();
            }, GetHipsShouldersAngle(), GetThighMidAngle()),
        });

        // Kept in a local so the same instance can be registered and also passed as the only
        // dependency of the normalized record in this batch.
        ComputedValue<double> totalDeviation = new ComputedValue<double>(StringTable.Resolve(1922801421), GetTotalDeviation, GetHeadTopValue(), GetStandingHeight());
        AddRecords(new List<ExerciseBase>
        {
            GetLowerBodyStanceCheck(),
            GetShoulderStanceCheck(),
            new ComputedValue<double>(StringTable.Resolve(1922761438), GetThighShinOffset, GetLeftAnkleAngle(), GetLeftThighAngle()),
            new ComputedValue<double>(StringTable.Resolve(1922761414), () => {
                // Right ankle angle minus right thigh angle, mirroring the left-side record built
                // just before it.
                return ComputeKneeAnkleOffset();
            }, GetRightAnkleAngle(), GetRightThighAngle()),
            totalDeviation,
            new ComputedValue<double>(StringTable.Resolve(1922762029), GetNormalizedDeviationOrZero, totalDeviation),
        });

        // The third batch holds only the face-view score and the two lean checks.
        AddRecords(new List<ExerciseBase>
        {
            GetFaceViewScore(),
            GetForwardLeanCheck(),
            GetSideLeanCheck()
        });
    }

    public ExerciseDefinition GetPipeline()
    {
        return definition;
    }

    /// <summary>
    /// Every getter returns its field, so repeated calls in the constructor give one shared
    /// instance, both as a registered record and as a dependency.
    /// </summary>
    public LazyValue<double> GetHeadTopValue()
    {
        return headTop;
    }

    public LazyValue<double> GetHipsMiddleValue()
    {
        return hipsMiddle;
    }

    public LazyValue<double> GetCenterOfMassValue()
    {
        return centerOfMass;
    }

    public ToleranceValue GetHeadTopPoint()
    {
        return headTopPoint;
    }

    public ToleranceValue GetHipsMiddlePoint()
    {
        return hipsMiddlePoint;
    }

    public LazyValue<double> GetShouldersMiddleValue()
    {
        return shouldersMiddle;
    }

    public AngleTolerance GetHipLevelCheck()
    {
        return hipLevel;
    }

    public AngleTolerance GetTorsoAlignmentCheck()
    {
        return torsoAlignment;
    }

    public AngleTolerance GetShoulderLevelCheck()
    {
        return shoulderLevel;
    }

    public AngleTolerance GetLeftThighTilt()
    {
        return leftThighTilt;
    }

    public AngleTolerance GetThighAlignment()
    {
        return thighAlignment;
    }

    public AngleTolerance GetRightThighTilt()
    {
        return rightThighTilt;
    }

    public AngleTolerance GetLeftShinTilt()
    {
        return leftShinTilt;
    }

    public AngleTolerance GetShinAlignment()
    {
        return shinAlignment;
    }

    public AngleTolerance GetRightShinTilt()
    {
        return rightShinTilt;
    }

    public AngleTolerance GetNeckAlignmentCheck()
    {
        return neckAlignment;
    }

    public LazyValue<double> GetCenterOfMassHeight()
    {
        return centerOfMassHeight;
    }

    public ToleranceValue GetHeadTopHeight()
    {
        return headTopHeight;
    }

    public LazyValue<double> GetHipsMiddleHeight()
    {
        return hipsMiddleHeight;
    }

    public LazyValue<double> GetShouldersMiddleHeight()
    {
        return shouldersMiddleHeight;
    }

    public AngleTolerance GetLeftThighAngle()
    {
        return leftThighAngle;
    }

    public AngleTolerance GetThighMidAngle()
    {
        return thighMidAngle;
    }

    public AngleTolerance GetRightThighAngle()
    {
        return rightThighAngle;
    }

    public AngleTolerance GetHipsShouldersAngle()
    {
        return hipsShouldersAngle;
    }

    public AngleTolerance GetLeftAnkleAngle()
    {
        return leftAnkleAngle;
    }

    public AngleTolerance GetRightAnkleAngle()
    {
        return rightAnkleAngle;
    }

    public AngleTolerance GetAnkleKneeAngle()
    {
        return ankleKneeAngle;
    }

    public AngleTolerance GetNeckSpanAngle()
    {
        return neckSpanAngle;
    }

    public double ComputeNeckTorsoOffset()
    {
        // Example: a neck value of 0.10 and a torso value of 0.04 give 0.06. A negative result
        // means the torso value is the larger.
        return GetNeckAlignmentCheck().Value - GetTorsoAlignmentCheck().Value;
    }

    public double ComputeShoulderNeckOffset()
    {
        // Neck span angle minus hips-shoulders angle; order matters, so swapping the operands
        // flips the sign.
        return GetNeckSpanAngle().Value - GetHipsShouldersAngle().Value;
    }

    public double ComputeTorsoHipOffset()
    {
        // Torso alignment minus hip level. For example, 0.05 - 0.02 = 0.03.
        return GetTorsoAlignmentCheck().Value - GetHipLevelCheck().Value;
    }

    public double ComputeHeadNeckOffset()
    {
        // Reads the hips-shoulders and thigh mid angles, not any head or neck measure.
        return GetHipsShouldersAngle().Value - GetThighMidAngle().Value;
    }

    public LazyValue<double> GetStandingHeight()
    {
        return standingHeight;
    }

    public AngleTolerance GetLowerBodyStanceCheck()
    {
        return lowerBodyStance;
    }

    public AngleTolerance GetShoulderStanceCheck()
    {
        return shoulderStance;
    }

    public double ComputeThighShinOffset()
    {
        // Left ankle angle minus left thigh angle. For example, 0.20 - 0.15 = 0.05.
        return GetLeftAnkleAngle().Value - GetLeftThighAngle().Value;
    }

    public double ComputeKneeAnkleOffset()
    {
        // Right-side counterpart of ComputeThighShinOffset, using the same operand order.
        return GetRightAnkleAngle().Value - GetRightThighAngle().Value;
    }

    public double ComputeTotalDeviation()
    {
        // Sums the head-top value, a fixed 0.03 and the standing height. For example, 1.70 + 0.03
        // + 0.05 = 1.78.
        return GetHeadTopValue().Value + 0.03 + GetStandingHeight().Value;
    }

    public double? ComputeNormalizedDeviation()
    {
        // Without a weight there is nothing to normalize, so the caller's fallback applies.
        if (!subjectWeight.HasValue)
        {
            return null;
        }

        double height = ComputeTotalDeviation();
        // Totals under 0.01, including zero and negatives, return null instead of dividing by a
        // tiny or non-positive number.
        if (height < 0.01)
        {
            return null;
        }

        // Divides the weight by the total twice. For example, 70 / 1.75 / 1.75 ≈ 22.86. The weight
        // was checked above, so the nullable result has a value here.
        return subjectWeight / height / height;
    }

    public ExerciseSource<double> GetFaceViewScore()
    {
        return faceViewScore;
    }

    public AngleTolerance GetForwardLeanCheck()
    {
        return forwardLean;
    }

    public AngleTolerance GetSideLeanCheck()
    {
        return sideLean;
    }

    public override void ApplySession(Gallabex.CapturedData.Record record, TrackingPointEvaluator evaluator)
    {
        // The base runs first, then the weight is read. If GetSubject returns null, the ?. leaves
        // subjectWeight null. Each call overwrites the weight, so an earlier session's weight does
        // not carry over.
        base.ApplySession(record, evaluator);
        subjectWeight = record.GetSubject()?.GetWeight();
    }

    /// <summary>
    /// These private wrappers give plain Func&lt;double&gt; method groups that the constructor
    /// passes to ComputedValue.
    /// </summary>
    double GetShoulderNeckOffset()
    {
        return ComputeShoulderNeckOffset();
    }

    double GetTorsoHipOffset()
    {
        return ComputeTorsoHipOffset();
    }

    double GetTotalDeviation()
    {
        return ComputeTotalDeviation();
    }

    double GetThighShinOffset()
    {
        return ComputeThighShinOffset();
    }

    /// <summary>
    /// Turns a missing weight or a total below 0.01 into 0.0, so this record always yields a
    /// number.
    /// </summary>
    double GetNormalizedDeviationOrZero()
    {
        return ComputeNormalizedDeviation() ?? 0.0;
    }
}
