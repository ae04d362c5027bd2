/// <summary>
/// An angle between two tracked points. FirstAxis and SecondAxis are passed to
/// StressTransforms.ComputeShearComponent; IsInverted flips the sign of the result.
/// </summary>
public class AngleRule : TrackedPointPair
{
    public AxisChoice FirstAxis;
    public AxisChoice SecondAxis;
    public bool IsInverted;
}
