/// <summary>
/// Mutable struct of four double components: X, Y, Z and W.
/// </summary>
internal struct Vector4d
{
    public System.Double X;
    public System.Double Y;
    public System.Double Z;
    public System.Double W;
}
