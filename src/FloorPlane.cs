/// <summary>
/// The floor plane A·x + B·y + C·z + D = 0 of the JSON export.
/// </summary>
internal struct FloorPlane
{
    public double A;
    public double B;
    public double C;
    public double D;
}
