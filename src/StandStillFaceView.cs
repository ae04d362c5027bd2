using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;
using static System.Math;

#region StandStillFaceView

/// <summary>
/// Stand still (face view)
/// </summary>
public sealed class StandStillFaceView : ProfiledReport
{
    #region Fields

    /// <summary>
    /// Reference signal of the score
    /// </summary>
    private LazyValue<double> _scoreSignal;

    /// <summary>
    /// Frame range of the pose
    /// </summary>
    private LazyValue<FrameRange> _poseSignal;

    /// <summary>
    /// Tilt angle of the feet.
    /// </summary>
    private readonly ExerciseSource<double> _tiltAngle =
        new ExerciseSource<double>(StringTable.Resolve(1922771709),
                                   PostureConfig.CreateFootSpec(ExerciseId.StandStillFaceView));

    /// <summary>
    /// Tolerance of the tilt to the left.
    /// </summary>
    private readonly AngleTolerance _leftTiltTolerance =
        new AngleTolerance(StringTable.Resolve(1922771949),
                           PostureConfig.CreateDirection(ExerciseId.StandStillFaceView, false),
                           0.08726646259971647);

    /// <summary>
    /// Tolerance of the tilt to the right.
    /// </summary>
    private readonly AngleTolerance _rightTiltTolerance =
        new AngleTolerance(StringTable.Resolve(1922771922),
                           PostureConfig.CreateDirection(ExerciseId.StandStillFaceView, true),
                           0.08726646259971647);

    #endregion
    #region Constructors and Cloning

    /// <summary>
    /// Creates a new StandStillFaceView object.
    /// </summary>
    /// <param name="pRange">The frame range</param>
    /// <param name="pMovementAssessment">The name of the report</param>
    private StandStillFaceView(ref FrameRange pRange, string pMovementAssessment)
      : base(ExerciseId.StandStillFaceView, pMovementAssessment)
    {
        // The pose signal must be set first, because the profile below reads PoseSignal().
        this.SetPoseSignal(new ExerciseDefinition(this.GetExerciseId(), ref pRange));

        this.AddMeasurement(ref pRange);

        // Trajectory of the exercise's start point over the pose frame range; its X values feed
        // ComputeScore.
        this.SetProfile(new TrajectorySeries(StringTable.Resolve(1922771510),
                                             PostureConfig.GetStartPoint(this.GetExerciseId()),
                                             this.PoseSignal()));

        // The score reference covers only the one frame range given to the constructor.
        this.SetScoreSignal(PostureConfig.CreateExercise(StringTable.Resolve(1922771676),
                                                         this.GetExerciseId(),
                                                         new FrameRange[] { pRange }));

        // Must follow SetProfile and SetScoreSignal, since the list reads GetProfile() and
        // ScoreSignal() directly when built.
        this.AddRecords(new List<ExerciseBase>
        {
            this.GetProfile(),
            this.PoseSignal(),
            this.ScoreSignal(),
            new ComputedValue<double>(StringTable.Resolve(1922771470),
                                      () => this.GetTotalValue(),
                                      this.GetProfile()),
            new ComputedValue<IReadOnlyList<Point2D>>(StringTable.Resolve(1922771575),
                                                      this.GetTrajectoryPoints,
                                                      this.GetProfile()),
            new ComputedValue<double>(StringTable.Resolve(1922771650),
                                      () => this.Score(),
                                      this.GetProfile(),
                                      this.ScoreSignal())
        });

        this.Initialize(this.GetProfile());

        this.AddRecords(new List<ExerciseBase>
        {
            this.TiltAngle(),
            this.LeftTiltTolerance(),
            this.RightTiltTolerance()
        });
    }

    /// <summary>
    /// Creates a new StandStillFaceView object.
    /// </summary>
    /// <param name="pRange">The frame range</param>
    public static StandStillFaceView Create(ref FrameRange pRange)
    {
        // The report name comes from the string table; callers only supply the range.
        return new StandStillFaceView(ref pRange, StringTable.Resolve(1922772254));
    }

    #endregion Constructors and Cloning

    #region Results

    /// <summary>
    /// Reference signal of the score
    /// </summary>
    public LazyValue<double> ScoreSignal()
    {
        return this._scoreSignal;
    }

    /// <summary>
    /// Set the reference signal of the score
    /// </summary>
    private void SetScoreSignal(LazyValue<double> pScoreSignal) =>
        this._scoreSignal = pScoreSignal;

    /// <summary>
    /// The score of the exercise.
    /// </summary>
    public double Score()
    {
        return this.ComputeScore();
    }

    /// <summary>
    /// Frame range of the pose
    /// </summary>
    public LazyValue<FrameRange> PoseSignal()
    {
        return this._poseSignal;
    }

    /// <summary>
    /// Set the frame range of the pose
    /// </summary>
    private void SetPoseSignal(LazyValue<FrameRange> pPoseSignal) =>
        this._poseSignal = pPoseSignal;

    /// <summary>
    /// Tilt angle of the feet.
    /// </summary>
    public ExerciseSource<double> TiltAngle()
    {
        return this._tiltAngle;
    }

    /// <summary>
    /// Tolerance of the tilt to the left.
    /// </summary>
    public AngleTolerance LeftTiltTolerance()
    {
        return this._leftTiltTolerance;
    }

    /// <summary>
    /// Tolerance of the tilt to the right.
    /// </summary>
    public AngleTolerance RightTiltTolerance()
    {
        return this._rightTiltTolerance;
    }

    /// <summary>calculate score</summary>
    protected double ComputeScore()
    {
        // A zero or negative reference gives the neutral 50 and avoids dividing by zero.
        if (ScoreSignal().Value <= double.Epsilon)
            return 50.0;

        // Average throws if the profile holds no values.
        var deviation =
            this.GetProfile().Value.GetValues()
                .Select(a => a.X)
                .Average();

        // Shifts the mean X by half the reference, so a zero mean deviation scores 50.
        var mean = ScoreSignal().Value / 2 + deviation;

        // Clamped to 0..100. Example: reference 4, mean X -1 gives (2 - 1) * 100 / 4 = 25; a mean
        // X of +2 or more gives 100.
        return Max(0, Min(100, 100 * mean / ScoreSignal().Value));
    }

    private IReadOnlyList<Point2D> GetTrajectoryPoints() => this.GetItems();

    #endregion Results
}

#endregion StandStillFaceView
