/*
 * A vertex holding only a position, tagged SV_Position for the shader input, with equality and
 * hashing based on that Vector3.
 */
using System;

using SharpDX;

using SharpDX.Toolkit.Graphics;


internal struct PositionVertex : System.IEquatable<PositionVertex>
{
	public PositionVertex(Vector3 position)
	{
		this.Position = position;
	}
    [VertexElement("SV_Position")]
	public Vector3 Position;

	/// <summary>
	/// Three 4-byte floats of the Vector3, 3 × 4 = 12.
	/// </summary>
	public static readonly int SizeInBytes = 12;

	public bool Equals(PositionVertex other)
	{
		return this.Position.Equals(other.Position);
	}

	public override bool Equals(object o)
	{
		// Returns false for null or any other type rather than throwing.
		return o is PositionVertex && this.Equals((PositionVertex)o);
	}

	public static bool operator ==(PositionVertex a, PositionVertex b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(PositionVertex a, PositionVertex b)
	{
		return !a.Equals(b);
	}

	public override int GetHashCode()
	{
		return this.Position.GetHashCode();
	}

	public override string ToString()
	{
		return (string.Format("SV_Position:{0}", this.Position));
	}
}
