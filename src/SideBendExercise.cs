/*
 * Builds the side bend exercise report. The constructor wires a fixed set of measurement records
 * from a calibration struct, and the public Compute methods derive numbers from those records when
 * they are evaluated through ComputedValue entries. Each tracked point has a left and a right
 * TrajectorySeries, each tied to that side's ExerciseDefinition, plus a SampleSeries built from
 * that series. Extents are read from the SampleSeries, and ankle scores combine a trajectory
 * sample with the shoulder tilt. Every getter returns a field assigned once in the constructor, so
 * all setters must run before the record lists are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// Side bend exercise
/// </summary>
public sealed class SideBendExercise : ExerciseReportBase
{
    /// <summary>
    /// Angle and tilt records. _shoulderTilt also serves as the scale ComputeScore divides by.
    /// </summary>
    private LazyValue<double> _leftShoulderAngle;
    private LazyValue<double> _rightShoulderAngle;
    private LazyValue<double> _leftHipAngle;
    private LazyValue<double> _rightHipAngle;
    private LazyValue<double> _shoulderTilt;
    /// <summary>
    /// One definition per side, built over that side's calibration frame range. That side's
    /// trajectory series and ankle score are tied to it.
    /// </summary>
    private ExerciseDefinition _leftDefinition;
    private ExerciseDefinition _rightDefinition;
    /// <summary>
    /// Holds a copy of the struct passed in. The definitions and the measurement union take refs
    /// into this copy, not into the caller's value.
    /// </summary>
    private SideBendCalibration _calibration;
    /// <summary>
    /// Each point series is paired with a SampleSeries constructed from it. ComputeExtent reads
    /// values from the SampleSeries.
    /// </summary>
    private TrajectorySeries _leftAnklePoint;
    private SampleSeries _leftAnkleRange;
    private TrajectorySeries _rightAnklePoint;
    private SampleSeries _rightAnkleRange;
    private TrajectorySeries _rightHandTip;
    private SampleSeries _rightHandRange;
    private TrajectorySeries _leftHandTip;
    private SampleSeries _leftHandRange;
    private TrajectorySeries _rightShoulderPoint;
    private SampleSeries _rightShoulderRange;
    private TrajectorySeries _leftShoulderPoint;
    private SampleSeries _leftShoulderRange;
    private TrajectorySeries _rightHipPoint;
    private SampleSeries _rightHipRange;
    private TrajectorySeries _leftHipPoint;
    private SampleSeries _leftHipRange;

    /// <summary>
    /// These three records come from field initializers, which run before the base constructor.
    /// They reach the report only through the last AddRecords call.
    /// </summary>
    private readonly ExerciseSource<double> _spineSideBend =
        new ExerciseSource<double>(
            StringTable.Resolve(1922771709),
            PostureConfig.CreateFootSpec(ExerciseId.SideBend));

    /// <summary>
    /// Both targets use the same tolerance value. They differ only in the direction flag given to
    /// CreateDirection: false here, true on the right.
    /// </summary>
    private readonly AngleTolerance _leftSideBendTarget =
        new AngleTolerance(
            StringTable.Resolve(1922771949),
            PostureConfig.CreateDirection(ExerciseId.SideBend, false),
            0.08726646259971647);

    private readonly AngleTolerance _rightSideBendTarget =
        new AngleTolerance(
            StringTable.Resolve(1922771922),
            PostureConfig.CreateDirection(ExerciseId.SideBend, true),
            0.08726646259971647);

    /// <summary>
    /// The in modifier passes the struct by read-only reference, and the next line stores a copy of
    /// it in _calibration.
    /// </summary>
    public SideBendExercise(in SideBendCalibration calibration)
        :
        base(ExerciseId.SideBend, StringTable.Resolve(1922775397))
    {
        _calibration = calibration;
        // The ref points into this instance's _calibration field, so the definition works on that
        // copy.
        _leftDefinition = new ExerciseDefinition(StringTable.Resolve(1922775382), ExerciseId.SideBend, ref _calibration.leftCalibration);
        _rightDefinition = new ExerciseDefinition(StringTable.Resolve(1922775362), ExerciseId.SideBend, ref _calibration.rightCalibration);

        SetLeftShoulderAngle(new ValueSource<double>(StringTable.Resolve(1922775469), PostureConfig.HandTipLeft, _leftDefinition));
        SetRightShoulderAngle(new ValueSource<double>(StringTable.Resolve(1922775436), PostureConfig.HandTipRight, _rightDefinition));

        // The hip angle records take the ranges from the parameter rather than from _calibration.
        // The two hold equal values at this point.
        SetLeftHipAngle(
            new RangeOfMotionMetric(
                StringTable.Resolve(1922775530),
                ExerciseId.SideBend,
                TrackingPointType.ShoulderLeftSurfaceCalibrated,
                calibration.leftCalibration));

        SetRightHipAngle(
            new RangeOfMotionMetric(
                StringTable.Resolve(1922775507),
                ExerciseId.SideBend,
                TrackingPointType.ShoulderRightSurfaceCalibrated,
                calibration.rightCalibration));

        // The tilt record takes both sides' ranges together, while the records above each take one
        // side.
        SetShoulderTilt(
            PostureConfig.CreateExercise(
                StringTable.Resolve(1922771676),
                GetExerciseId(),
                new[] { calibration.leftCalibration, calibration.rightCalibration }));

        // Both ankle series start from the same ankle middle point. They differ only in the
        // definition, and so in the calibration range, they follow.
        SetLeftAnklePoint(
            new TrajectorySeries(
                StringTable.Resolve(1922775099),
                PostureConfig.CreateStartPoint(GetExerciseId(), TrackingPointType.AnklesMiddleAnatomic),
                _leftDefinition));
        // The getter runs after the setter, so the SampleSeries is built on the series just
        // stored.
        SetLeftAnkleRange(new SampleSeries(StringTable.Resolve(1922775055), GetLeftAnklePoint()));

        SetRightAnklePoint(
            new TrajectorySeries(
                StringTable.Resolve(1922775141),
                PostureConfig.CreateStartPoint(GetExerciseId(), TrackingPointType.AnklesMiddleAnatomic),
                _rightDefinition));
        SetRightAnkleRange(new SampleSeries(StringTable.Resolve(1922775224), GetRightAnklePoint()));

        // The hand, shoulder and hip series below follow the ankle pattern but use
        // CreateExerciseStart instead of CreateStartPoint.
        SetLeftHandTip(
            new TrajectorySeries(
                StringTable.Resolve(1922775181),
                PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.HandTipLeftSurface),
                _leftDefinition));
        SetLeftHandRange(new SampleSeries(StringTable.Resolve(1922775280), GetLeftHandTip()));

        SetRightHandTip(
            new TrajectorySeries(
                StringTable.Resolve(1922775246),
                PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.HandTipRightSurface),
                _rightDefinition));
        SetRightHandRange(new SampleSeries(StringTable.Resolve(1922775856), GetRightHandTip()));

        SetLeftShoulderPoint(
            new TrajectorySeries(
                StringTable.Resolve(1922775821),
                PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.ShoulderLeftSurfaceCalibrated),
                _leftDefinition));
        SetLeftShoulderRange(new SampleSeries(StringTable.Resolve(1922775916), GetLeftShoulderPoint()));

        SetRightShoulderPoint(
            new TrajectorySeries(
                StringTable.Resolve(1922775878),
                PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.ShoulderRightSurfaceCalibrated),
                _rightDefinition));
        SetRightShoulderRange(new SampleSeries(StringTable.Resolve(1922775972), GetRightShoulderPoint()));

        // Both hip series track the middle hip point, and the side comes only from the definition
        // passed in.
        SetLeftHipPoint(
            new TrajectorySeries(
                StringTable.Resolve(1922776061),
                PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.HipsMiddleAnatomic),
                _leftDefinition));
        SetLeftHipRange(new SampleSeries(StringTable.Resolve(1922776026), GetLeftHipPoint()));

        SetRightHipPoint(
            new TrajectorySeries(
                StringTable.Resolve(1922775602),
                PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.HipsMiddleAnatomic),
                _rightDefinition));
        SetRightHipRange(new SampleSeries(StringTable.Resolve(1922775566), GetRightHipPoint()));

        // Every setter has run by now. Each ComputedValue sits right after the series it is given,
        // and the two ankle scores also take that side's definition.
        AddRecords(
            new List<ExerciseBase>
            {
                GetLeftShoulderAngle(),
                GetRightShoulderAngle(),
                GetLeftHipAngle(),
                GetRightHipAngle(),
                _leftDefinition,
                _rightDefinition,
                GetShoulderTilt(),
                GetLeftAnklePoint(),
                GetLeftAnkleRange(),
                GetRightAnklePoint(),
                GetRightAnkleRange(),
                GetLeftHandTip(),
                GetLeftHandRange(),
                new ComputedValue<double>(StringTable.Resolve(1922775653), ComputeLeftHandExtent, GetLeftHandRange()),
                GetRightHandTip(),
                GetRightHandRange(),
                new ComputedValue<double>(StringTable.Resolve(1922775617), ComputeRightHandExtent, GetRightHandRange()),
                GetLeftShoulderPoint(),
                GetLeftShoulderRange(),
                new ComputedValue<double>(StringTable.Resolve(1922775708), ComputeLeftShoulderExtent, GetLeftShoulderRange()),
                GetRightShoulderPoint(),
                GetRightShoulderRange(),
                new ComputedValue<double>(StringTable.Resolve(1922775796), ComputeRightShoulderExtent, GetRightShoulderRange()),
                GetLeftHipPoint(),
                GetLeftHipRange(),
                new ComputedValue<double>(StringTable.Resolve(1922775755), ComputeLeftHipExtent, GetLeftHipRange()),
                GetRightHipPoint(),
                GetRightHipRange(),
                new ComputedValue<double>(StringTable.Resolve(1922776353), ComputeRightHipExtent, GetRightHipRange()),
                new ComputedValue<double>(StringTable.Resolve(1922776438), ComputeLeftAnkleScore, GetLeftAnklePoint(), _leftDefinition),
                new ComputedValue<double>(StringTable.Resolve(1922776394), ComputeRightAnkleScore, GetRightAnklePoint(), _rightDefinition)
            });

        // measured is a local because AddMeasurement takes it by ref. The union combines the two
        // sides' calibration ranges.
        FrameRange measured = FrameRange.Union(ref _calibration.leftCalibration, ref _calibration.rightCalibration);
        AddMeasurement(ref measured);

        // The spine and target records are added after the measurement.
        AddRecords(
            new List<ExerciseBase>
            {
                GetSpineSideBend(),
                GetLeftSideBendTarget(),
                GetRightSideBendTarget()
            });
    }

    public LazyValue<double> GetLeftShoulderAngle() => _leftShoulderAngle;

    private void SetLeftShoulderAngle(LazyValue<double> value)
    {
        _leftShoulderAngle = value;
    }

    public LazyValue<double> GetRightShoulderAngle() => _rightShoulderAngle;

    private void SetRightShoulderAngle(LazyValue<double> value)
    {
        _rightShoulderAngle = value;
    }

    public LazyValue<double> GetLeftHipAngle() => _leftHipAngle;

    private void SetLeftHipAngle(LazyValue<double> value)
    {
        _leftHipAngle = value;
    }

    public LazyValue<double> GetRightHipAngle() => _rightHipAngle;

    private void SetRightHipAngle(LazyValue<double> value)
    {
        _rightHipAngle = value;
    }

    public LazyValue<double> GetShoulderTilt() => _shoulderTilt;

    private void SetShoulderTilt(LazyValue<double> value)
    {
        _shoulderTilt = value;
    }

    /// <summary>
    /// The ankle setters are protected and the others private. In this class every setter is called
    /// only from the constructor.
    /// </summary>
    public TrajectorySeries GetLeftAnklePoint() => _leftAnklePoint;

    protected void SetLeftAnklePoint(TrajectorySeries value)
    {
        _leftAnklePoint = value;
    }

    public SampleSeries GetLeftAnkleRange() => _leftAnkleRange;

    protected void SetLeftAnkleRange(SampleSeries value)
    {
        _leftAnkleRange = value;
    }

    public TrajectorySeries GetRightAnklePoint() => _rightAnklePoint;

    protected void SetRightAnklePoint(TrajectorySeries value)
    {
        _rightAnklePoint = value;
    }

    public SampleSeries GetRightAnkleRange() => _rightAnkleRange;

    protected void SetRightAnkleRange(SampleSeries value)
    {
        _rightAnkleRange = value;
    }

    public TrajectorySeries GetRightHandTip() => _rightHandTip;

    private void SetRightHandTip(TrajectorySeries value)
    {
        _rightHandTip = value;
    }

    public SampleSeries GetRightHandRange() => _rightHandRange;

    private void SetRightHandRange(SampleSeries value)
    {
        _rightHandRange = value;
    }

    /// <summary>
    /// Evaluated through the ComputedValue registered right after the right hand range.
    /// </summary>
    public double ComputeRightHandExtent() => ComputeExtent(GetRightHandRange(), true);

    public TrajectorySeries GetLeftHandTip() => _leftHandTip;

    private void SetLeftHandTip(TrajectorySeries value)
    {
        _leftHandTip = value;
    }

    public SampleSeries GetLeftHandRange() => _leftHandRange;

    private void SetLeftHandRange(SampleSeries value)
    {
        _leftHandRange = value;
    }

    public double ComputeLeftHandExtent() => ComputeExtent(GetLeftHandRange(), false);

    public TrajectorySeries GetRightShoulderPoint() => _rightShoulderPoint;

    private void SetRightShoulderPoint(TrajectorySeries value)
    {
        _rightShoulderPoint = value;
    }

    public SampleSeries GetRightShoulderRange() => _rightShoulderRange;

    private void SetRightShoulderRange(SampleSeries value)
    {
        _rightShoulderRange = value;
    }

    public double ComputeRightShoulderExtent() => ComputeExtent(GetRightShoulderRange(), true);

    public TrajectorySeries GetLeftShoulderPoint() => _leftShoulderPoint;

    private void SetLeftShoulderPoint(TrajectorySeries value)
    {
        _leftShoulderPoint = value;
    }

    public SampleSeries GetLeftShoulderRange() => _leftShoulderRange;

    private void SetLeftShoulderRange(SampleSeries value)
    {
        _leftShoulderRange = value;
    }

    public double ComputeLeftShoulderExtent() => ComputeExtent(GetLeftShoulderRange(), false);

    public TrajectorySeries GetRightHipPoint() => _rightHipPoint;

    private void SetRightHipPoint(TrajectorySeries value)
    {
        _rightHipPoint = value;
    }

    public SampleSeries GetRightHipRange() => _rightHipRange;

    private void SetRightHipRange(SampleSeries value)
    {
        _rightHipRange = value;
    }

    public double ComputeRightHipExtent() => ComputeExtent(GetRightHipRange(), true);

    public TrajectorySeries GetLeftHipPoint() => _leftHipPoint;

    private void SetLeftHipPoint(TrajectorySeries value)
    {
        _leftHipPoint = value;
    }

    public SampleSeries GetLeftHipRange() => _leftHipRange;

    private void SetLeftHipRange(SampleSeries value)
    {
        _leftHipRange = value;
    }

    public double ComputeLeftHipExtent() => ComputeExtent(GetLeftHipRange(), false);

    /// <summary>
    /// Largest deviation from the first sample, keeping its sign
    /// </summary>
    private double ComputeExtent(SampleSeries range, bool isRightSide)
    {
        // A null or empty sample list returns 0 instead of reaching Max or Min, which would fail
        // on an empty sequence.
        IReadOnlyList<double> values = range.Value.GetValues();
        if (values == null || values.Count == 0)
        {
            return 0d;
        }

        var reference = values[0];
        // Max is at least 0 and Min at most 0, because the first sample contributes 0 to both.
        double max = values.Max(v => v - reference);
        double min = values.Min(v => v - reference);
        // A tie returns min, because max is picked only when its magnitude is strictly larger. For
        // example, values 2, 5 and -1 give max 3 and min -3, so -3 is returned.
        return Math.Abs(max) > Math.Abs(min) ? max : min;
    }

    public double ComputeLeftAnkleScore()
    {
        var anklePoint = GetLeftAnklePoint();
        // leftLimit is a frame number, which ComputeScore converts to a sample index.
        return ComputeScore(anklePoint, _calibration.leftLimit);
    }

    public double ComputeRightAnkleScore()
    {
        var anklePoint = GetRightAnklePoint();
        return ComputeScore(anklePoint, _calibration.rightLimit);
    }

    /// <summary>
    /// Score from 0 to 100 of the point's offset at the given frame, relative to the shoulder tilt
    /// </summary>
    protected double ComputeScore(TrajectorySeries point, int frame)
    {
        // A tilt at or below double.Epsilon, including zero or a negative value, returns the
        // midpoint 50 and avoids dividing by the tilt below.
        if (GetShoulderTilt().Value <= double.Epsilon)
        {
            return 50d;
        }

        FrameRange frameRange = point.GetFrameRange();
        // Maps the frame linearly onto the sample count, multiplying before the integer division.
        // For example, frame 30 in the range 10 to 60 with 100 samples gives 20 * 100 / 50 = 40.
        int index = (frame - frameRange.StartFrame) * point.Value.GetCount() / (frameRange.EndFrame - frameRange.StartFrame);
        // Only the X component of the sample is used.
        double offset = point.Value.GetValues()[index].X;
        // Shifting by half the tilt places a zero offset at 50. For example, tilt 0.4 and offset
        // 0.1 give 0.3 / 0.4, which scores 75.
        double position = GetShoulderTilt().Value / 2d + offset;
        // The score is clamped to 0..100, so offset -0.3 with tilt 0.4 gives -25 and returns 0.
        return Math.Max(0d, Math.Min(100d, 100d * position / GetShoulderTilt().Value));
    }

    public ExerciseSource<double> GetSpineSideBend() => _spineSideBend;

    public AngleTolerance GetLeftSideBendTarget() => _leftSideBendTarget;

    public AngleTolerance GetRightSideBendTarget() => _rightSideBendTarget;

    /// <summary>
    /// Calibration ranges and limit frames for both sides
    /// </summary>
    public struct SideBendCalibration
    {
        /// <summary>
        /// The constructor passes the FrameRange members by ref, which C# allows for fields but not
        /// properties. Each limit is a frame number used for that side's ankle score.
        /// </summary>
        public FrameRange leftCalibration;
        public int leftLimit;
        public FrameRange rightCalibration;
        public int rightLimit;
    }
}
