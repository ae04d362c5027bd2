/// <summary>
/// Holds an axis choice plus smoothing and damping factors, both defaulting to 0.5.
/// </summary>
sealed class SmoothingParameters : TrackedPointPair
{
    public AxisChoice Options;
    public double Smoothing = 0.5;
    public double Damping = 0.5;
}
