/*
 * Treats two Orientation values as equal when roll, pitch and yaw each match within a
 * DoubleTolerance built from epsilon (default 1E-06). It hashes them by XOR of the three component
 * hashes from that same tolerance object.
 */
using System.Collections.Generic;

internal sealed class TolerantPointComparer : IEqualityComparer<Orientation>
{
	private readonly DoubleTolerance floatComparer;

	public TolerantPointComparer( double epsilon = 1E-06 )
	{
		this.floatComparer = new DoubleTolerance( epsilon );
	}

	public double GetTolerance() => this.floatComparer.GetTolerance();
	public bool Equals( Orientation x, Orientation y )
	{
		if( this.floatComparer.Equals( x.GetRoll(), y.GetRoll() ) )
		{
			if( this.floatComparer.Equals( x.GetPitch(), y.GetPitch() ) )
			{
				if( this.floatComparer.Equals( x.GetYaw(), y.GetYaw() ) )
				{
					return true;
				}
			}
		}

		return false;
	}

	public int GetHashCode( Orientation obj )
	{
		return this.floatComparer.GetHashCode( obj.GetRoll() ) ^
		       this.floatComparer.GetHashCode( obj.GetPitch() ) ^
		       this.floatComparer.GetHashCode( obj.GetYaw() );
	}
}
