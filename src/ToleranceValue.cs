using static System.Math;


/// <summary>
/// Value from an exercise source, judged against a symmetric absolute tolerance.
/// </summary>
public sealed class ToleranceValue : ExerciseSource<double>
{
    private double mTolerance;

    /// <summary>
    /// Creates a new ToleranceValue object.
    /// </summary>
    /// <param name="loadPath">Path to the value</param>
    /// <param name="source">Source for loading of the value</param>
    public ToleranceValue(string loadPath, TrackingPointSelector2 source)
      : base(loadPath, source)
    {
        // Default tolerance; subclasses can change it through SetTolerance.
        SetTolerance(0.006);
    }

    #region Functions

    /// <summary>
    /// True, if the absolute value lies within the tolerance
    /// </summary>
    public bool IsWithinTolerance()
    {
        // The bound is inclusive and the sign ignored: -0.006 and 0.006 both pass the default.
        if (Abs(Value) <= this.Tolerance())
            return true;

        return false;
    }
    #endregion

    /// <summary>
    /// Tolerance of the value.
    /// </summary>
    public double Tolerance()
    {
        return this.mTolerance;
    }

    /// <summary>
    /// The new value for the tolerance of the value.
    /// </summary>
    protected void SetTolerance(double pTolerance)
    {
        mTolerance = pTolerance;
    }
}
