/// <summary>
/// A 3-D point of the JSON export.
/// </summary>
internal struct JointPosition
{
    public double X;
    public double Y;
    public double Z;
}
