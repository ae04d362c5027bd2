/*
 * Builds a right-side squat exercise whose records come from one knee point series. The
 * constructor picks the knee source by the technical flag, then derives an angle calculation
 * against the centre of mass and a sample series from that source. It adds an ankle average and
 * registers all of these, plus a fixed angle tolerance, with the base class.
 */
using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

public sealed class SquatRightKneeAssessment : PostureExerciseBase
{
    private IPointSeriesSource m_KneeTracker;
    private PostureAngleCalculator m_DepthAnalyzer;
    private SampleSeries m_AlignmentChecker;
    private TrackingPointAverage m_AnkleTracker;
    /// <summary>
    /// Field initializers run before the base constructor, so this tolerance already exists when
    /// the constructor registers it. It is readonly and never reassigned.
    /// </summary>
    private readonly AngleTolerance m_ToleranceThreshold = new AngleTolerance(StringTable.Resolve(1922771922), PostureConfig.CreateDirection(ExerciseId.SquatRight, true), 0.08726646259971647);

    private SquatRightKneeAssessment(ref FrameRange range, bool technical) : base(ExerciseId.SquatRight, StringTable.Resolve(1922776630), ref range)
    {
        // With technical false, the knee comes from a trajectory series anchored at the exercise
        // start. With true, it comes from a check that pairs the knee with the technical ankle
        // point.
        if (!technical)
        {
            SetKneeTracker(new TrajectorySeries(StringTable.Resolve(1922776545), PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.KneeRightAnatomic), Context));
        }
        else
        {
            SetKneeTracker(new TechnicalKneeCheck(StringTable.Resolve(1922776545), GetExerciseId(), TrackingPointType.KneeRightAnatomic, TrackingPointType.TechnicalPointAnkleRight, Context));
        }
        // Must follow the knee setter: both calculators read KneeTracker(), which is still null
        // before it.
        SetDepthAnalyzer(new PostureAngleCalculator(StringTable.Resolve(1922776082), KneeTracker(), CenterOfMass()));
        SetAlignmentChecker(new SampleSeries(StringTable.Resolve(1922776139), KneeTracker()));
        SetAnkleTracker(new TrackingPointAverage(StringTable.Resolve(1922776212), GetExerciseId(), TrackingPointType.AnkleRightAnatomic));

        // Registers the knee source's lazy series, not the source itself, ahead of the tolerance
        // added separately below.
        AddRecords(new List<ExerciseBase>
        {
            KneeTracker().GetLazySeries(),
            DepthAnalyzer(),
            AlignmentChecker(),
            AnkleTracker()
        });
        AddRecords(new List<ExerciseBase> { ToleranceThreshold() });
    }

    public IPointSeriesSource KneeTracker()
    {
        return m_KneeTracker;
    }

    private void SetKneeTracker(IPointSeriesSource tracker)
    {
        m_KneeTracker = tracker;
    }

    public PostureAngleCalculator DepthAnalyzer()
    {
        return m_DepthAnalyzer;
    }

    private void SetDepthAnalyzer(PostureAngleCalculator analyzer)
    {
        m_DepthAnalyzer = analyzer;
    }

    public SampleSeries AlignmentChecker()
    {
        return m_AlignmentChecker;
    }

    private void SetAlignmentChecker(SampleSeries checker)
    {
        m_AlignmentChecker = checker;
    }

    public AngleTolerance ToleranceThreshold()
    {
        return m_ToleranceThreshold;
    }

    public TrackingPointAverage AnkleTracker()
    {
        return m_AnkleTracker;
    }

    private void SetAnkleTracker(TrackingPointAverage tracker)
    {
        m_AnkleTracker = tracker;
    }

    /// <summary>
    /// This is the only way to construct the class, since the constructor is private. The range is
    /// forwarded by reference to the base constructor.
    /// </summary>
    public static SquatRightKneeAssessment Create(ref FrameRange range, bool technical)
    {
        return new SquatRightKneeAssessment(ref range, technical);
    }
}
