using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// A mesh vertex with a position and a normal. The members are fields so that they can be passed
/// by reference to the vector helpers.
/// </summary>
internal struct VertexPositionNormal
{
    [VertexElement("SV_Position")]
    public Vector3 Position;

    [VertexElement("NORMAL")]
    public Vector3 Normal;
}
