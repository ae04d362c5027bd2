/// <summary>
/// Mutable struct holding a pair of double X and Y coordinates.
/// </summary>
internal struct Point2d
{
    public System.Double X;
    public System.Double Y;
}
