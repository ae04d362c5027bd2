using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;

/// <summary>
/// The squat exercise carried out on the left leg.
/// </summary>
public sealed class SquatLeftAssessment : PostureExerciseBase
{
    private IPointSeriesSource _kneeCheck;
    private PostureAngleCalculator _postureCheck;
    private SampleSeries _alignmentCheck;
    private TrackingPointAverage _ankleCheck;

    /// <summary>
    /// The tolerance of 5 degrees (in radians) for the squat direction.
    /// </summary>
    private readonly AngleTolerance _toleranceThreshold
        = new AngleTolerance(StringTable.Resolve(1922771949), PostureConfig.CreateDirection(ExerciseId.SquatLeft, false), 0.08726646259971647);

    /// <summary>
    /// Initializes a new instance of the <see cref="SquatLeftAssessment"/> class.
    /// </summary>
    /// <param name="range">The frame range of the recorded exercise.</param>
    /// <param name="deviceMirrorOrientation">Whether the knee check uses the technical ankle point.</param>
    private SquatLeftAssessment(ref FrameRange range, bool deviceMirrorOrientation)
        : base(ExerciseId.SquatLeft, StringTable.Resolve(1922777030), ref range)
    {
        // When false, the knee check follows the anatomic left knee from the exercise start; when
        // true, it pairs that knee with the technical left ankle point. Both share the same title
        // string.
        if (!deviceMirrorOrientation)
        {
            SetKneeCheck(new TrajectorySeries(
                StringTable.Resolve(1922776459),
                PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.KneeLeftAnatomic),
                Context));
        }
        else
        {
            SetKneeCheck(new TechnicalKneeCheck(
                StringTable.Resolve(1922776459),
                GetExerciseId(),
                TrackingPointType.KneeLeftAnatomic,
                TrackingPointType.TechnicalPointAnkleLeft,
                Context));
        }

        // The posture and alignment checks are built from the knee check, so it must be set first
        // or they receive null.
        SetPostureCheck(new PostureAngleCalculator(StringTable.Resolve(1922776118), GetKneeCheck(), CenterOfMass()));
        SetAlignmentCheck(new SampleSeries(StringTable.Resolve(1922776173), GetKneeCheck()));
        SetAnkleCheck(new TrackingPointAverage(StringTable.Resolve(1922776232), GetExerciseId(), TrackingPointType.AnkleLeftAnatomic));

        // Each record's order in this list fixes its order among the exercise's records. The knee
        // check contributes its pages, not itself.
        AddRecords(new List<ExerciseBase>
        {
            GetKneeCheck().GetLazySeries(),
            GetPostureCheck(),
            GetAlignmentCheck(),
            GetAnkleCheck(),
        });
        // The tolerance is added in a separate later batch, so it always follows the four checks.
        // Its 0.08726646259971647 rad is 5 × π / 180, i.e. 5°.
        AddRecords(new List<ExerciseBase>
        {
            GetToleranceThreshold(),
        });
    }

    /// <summary>
    /// Gets the knee check of the left leg.
    /// </summary>
    public IPointSeriesSource GetKneeCheck()
    {
        return _kneeCheck;
    }

    /// <summary>
    /// The setters are private and only the constructor calls them, so the checks never change
    /// after construction.
    /// </summary>
    private void SetKneeCheck(IPointSeriesSource kneeCheck)
    {
        _kneeCheck = kneeCheck;
    }

    /// <summary>
    /// Gets the posture check of the left leg.
    /// </summary>
    public PostureAngleCalculator GetPostureCheck()
    {
        return _postureCheck;
    }

    private void SetPostureCheck(PostureAngleCalculator postureCheck)
    {
        _postureCheck = postureCheck;
    }

    /// <summary>
    /// Gets the alignment check of the left leg.
    /// </summary>
    public SampleSeries GetAlignmentCheck()
    {
        return _alignmentCheck;
    }

    private void SetAlignmentCheck(SampleSeries alignmentCheck)
    {
        _alignmentCheck = alignmentCheck;
    }

    /// <summary>
    /// Gets the tolerance threshold of the squat direction.
    /// </summary>
    public AngleTolerance GetToleranceThreshold()
    {
        return _toleranceThreshold;
    }

    /// <summary>
    /// Gets the ankle check of the left leg.
    /// </summary>
    public TrackingPointAverage GetAnkleCheck()
    {
        return _ankleCheck;
    }

    private void SetAnkleCheck(TrackingPointAverage ankleCheck)
    {
        _ankleCheck = ankleCheck;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="SquatLeftAssessment"/> class.
    /// </summary>
    /// <param name="range">The frame range of the recorded exercise.</param>
    /// <param name="deviceMirrorOrientation">Whether the knee check uses the technical ankle point.</param>
    public static SquatLeftAssessment Create(ref FrameRange range, bool deviceMirrorOrientation)
    {
        // Creation goes through this factory because the constructor is private. The range is
        // passed on by ref.
        return new SquatLeftAssessment(ref range, deviceMirrorOrientation);
    }
}
