using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// A mesh vertex with a position and a normal. The members are fields so that they can be passed
/// by reference to the vector helpers.
/// </summary>
internal struct VertexPositionNormal : System.IEquatable<VertexPositionNormal>
{
    [VertexElement("SV_Position")]
    public Vector3 Position;

    [VertexElement("NORMAL")]
    public Vector3 Normal;

    public bool Equals(VertexPositionNormal other)
    {
        return this.Position.Equals(other.Position) && this.Normal.Equals(other.Normal);
    }

    public override bool Equals(object o)
    {
        return o is VertexPositionNormal && this.Equals((VertexPositionNormal)o);
    }

    public override int GetHashCode()
    {
        return this.Position.GetHashCode() * 397 ^ this.Normal.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("SV_Position:{0} NORMAL:{1}", this.Position, this.Normal);
    }
}
