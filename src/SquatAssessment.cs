/*
 * Builds the evaluation records for the squat exercise. The private constructor, reached only
 * through Create, chooses the knee point sources by identicalTimeSeriesLengths: a TrajectorySeries
 * when it is false, and a TechnicalKneeCheck that also uses the technical ankle point when it is
 * true. Knee angles against the centre of mass and knee distance series are built on those
 * sources, and ankle averages are added. Together with the depth series and the two angle
 * tolerances, all of these are registered with the base through AddRecords and exposed by getters.
 */
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using Gallabex.PostureAssessment.Evaluation;
using Gallabex.PostureAssessment.Evaluation.EvaluationData;
using Gallabex.PostureAssessment.TrackingPoints;

public sealed class SquatAssessment : PostureExerciseBase
{
    /// <summary>
    /// Each of these fields is assigned once in the constructor through its private setter.
    /// </summary>
    private IPointSeriesSource leftKnee;
    private PostureAngleCalculator leftKneeAngle;
    private IPointSeriesSource rightKnee;
    private PostureAngleCalculator rightKneeAngle;
    private SampleSeries leftKneeDistance;
    private SampleSeries rightKneeDistance;
    private TrackingPointAverage leftAnkle;
    private TrackingPointAverage rightAnkle;
    /// <summary>
    /// Built at field initialisation, before the constructor body runs, from the squat foot spec.
    /// </summary>
    private readonly ExerciseSource<double> depthSeries = new ExerciseSource<double>(StringTable.Resolve(1922771709), PostureConfig.CreateFootSpec(ExerciseId.Squat));
    // 5 degrees in radians
    private readonly AngleTolerance leftThreshold = new AngleTolerance(StringTable.Resolve(1922771949), PostureConfig.CreateDirection(ExerciseId.Squat, false), 0.08726646259971647);
    /// <summary>
    /// Same tolerance as the left side; only the direction flag differs (true here, false for the
    /// left).
    /// </summary>
    private readonly AngleTolerance rightThreshold = new AngleTolerance(StringTable.Resolve(1922771922), PostureConfig.CreateDirection(ExerciseId.Squat, true), 0.08726646259971647);

    /// <summary>
    /// The frame range is passed by reference straight on to the base constructor.
    /// </summary>
    private SquatAssessment(ref FrameRange frameRange, bool identicalTimeSeriesLengths) : base(ExerciseId.Squat, StringTable.Resolve(1922776477), ref frameRange)
    {
        // Chooses how the knee points are sourced; both branches use the same names and knee point
        // types.
        if (!identicalTimeSeriesLengths)
        {
            SetLeftKnee(new TrajectorySeries(StringTable.Resolve(1922776459), PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.KneeLeftAnatomic), Context));
            SetRightKnee(new TrajectorySeries(StringTable.Resolve(1922776545), PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.KneeRightAnatomic), Context));
        }
        else
        {
            SetLeftKnee(new TechnicalKneeCheck(StringTable.Resolve(1922776459), GetExerciseId(), TrackingPointType.KneeLeftAnatomic, TrackingPointType.TechnicalPointAnkleLeft, Context));
            SetRightKnee(new TechnicalKneeCheck(StringTable.Resolve(1922776545), GetExerciseId(), TrackingPointType.KneeRightAnatomic, TrackingPointType.TechnicalPointAnkleRight, Context));
        }
        
        // Must run after the knee setters, because LeftKnee() and RightKnee() return the fields,
        // which are still null before them.
        SetLeftKneeAngle(new PostureAngleCalculator(StringTable.Resolve(1922776118), LeftKnee(), CenterOfMass()));
        SetRightKneeAngle(new PostureAngleCalculator(StringTable.Resolve(1922776082), RightKnee(), CenterOfMass()));
        SetLeftKneeDistance(new SampleSeries(StringTable.Resolve(1922776173), LeftKnee()));
        SetRightKneeDistance(new SampleSeries(StringTable.Resolve(1922776139), RightKnee()));
        SetLeftAnkle(new TrackingPointAverage(StringTable.Resolve(1922776232), GetExerciseId(), TrackingPointType.AnkleLeftAnatomic));
        SetRightAnkle(new TrackingPointAverage(StringTable.Resolve(1922776212), GetExerciseId(), TrackingPointType.AnkleRightAnatomic));

        // The knee sources are registered through their lazy series rather than as the sources
        // themselves.
        this.AddRecords(new System.Collections.Generic.List<ExerciseBase> { LeftKnee().GetLazySeries(), RightKnee().GetLazySeries(), LeftKneeAngle(), RightKneeAngle(), LeftKneeDistance(), RightKneeDistance(), LeftAnkle(), RightAnkle() });
        // The second batch holds the three records created by field initialisers.
        this.AddRecords(new System.Collections.Generic.List<ExerciseBase> { DepthSeries(), LeftThreshold(), RightThreshold() });
    }
    
    public IPointSeriesSource LeftKnee()
    {
        return leftKnee;
    }
    
    private void SetLeftKnee(IPointSeriesSource value)
    {
        leftKnee = value;
    }

    public PostureAngleCalculator LeftKneeAngle()
    {
        return leftKneeAngle;
    }
    
    private void SetLeftKneeAngle(PostureAngleCalculator value)
    {
        leftKneeAngle = value;
    }
    
    public IPointSeriesSource RightKnee()
    {
        return rightKnee;
    }
    
    private void SetRightKnee(IPointSeriesSource value)
    {
        rightKnee = value;
    }

    public PostureAngleCalculator RightKneeAngle()
    {
        return rightKneeAngle;
    }
    
    private void SetRightKneeAngle(PostureAngleCalculator value)
    {
        rightKneeAngle = value;
    }

    public SampleSeries LeftKneeDistance()
    {
        return leftKneeDistance;
    }
    
    private void SetLeftKneeDistance(SampleSeries value)
    {
        leftKneeDistance = value;
    }

    public SampleSeries RightKneeDistance()
    {
        return rightKneeDistance;
    }
    
    private void SetRightKneeDistance(SampleSeries value)
    {
        rightKneeDistance = value;
    }
    
    public ExerciseSource<double> DepthSeries()
    {
        return depthSeries;
    }

    public AngleTolerance LeftThreshold()
    {
        return leftThreshold;
    }

    public AngleTolerance RightThreshold()
    {
        return rightThreshold;
    }
    
    public TrackingPointAverage LeftAnkle()
    {
        return leftAnkle;
    }
    
    private void SetLeftAnkle(TrackingPointAverage value)
    {
        leftAnkle = value;
    }

    public TrackingPointAverage RightAnkle()
    {
        return rightAnkle;
    }

    private void SetRightAnkle(TrackingPointAverage value)
    {
        rightAnkle = value;
    }

    /// <summary>
    /// The only way to construct an instance, since the constructor is private.
    /// </summary>
    public static SquatAssessment Create(ref FrameRange frameRange, bool identicalTimeSeriesLengths)
    {
        return new SquatAssessment(ref frameRange, identicalTimeSeriesLengths);
    }
}
