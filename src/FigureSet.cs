/// <summary>
/// The leg angles of a balance trace (radians) and the offsets of the trace before and after the
/// cross point, per side.
/// </summary>
public sealed class FigureSet
{
    public double LeftAngle;
    public double RightAngle;
    public double LeftDistY;
    public double RightDistY;
    public double LeftDistX;
    public double RightDistX;
}
