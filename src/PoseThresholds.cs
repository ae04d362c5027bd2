/// <summary>
/// AngleRule with low and high thresholds, both starting at 0.5.
/// </summary>
internal sealed class PoseThresholds : AngleRule
{
    public double thresholdLow = 0.5;
    public double thresholdHigh = 0.5;

    public PoseThresholds()
    {
    }
}
