/*
 * Compares Vector42 values component by component within a tolerance, 1e-6 by default, held in a
 * DoubleTolerance, and combines that helper's per-component hashes with XOR.
 */
using System;
using System.Collections.Generic;

internal sealed class Vector4Comparer : IEqualityComparer<Vector42>
{
  readonly DoubleTolerance eps;

  public Vector4Comparer( double tolerance = 1e-6 ) 
    => eps = new DoubleTolerance( tolerance );

  public double GetTolerance() => eps.GetTolerance();

  public bool Equals( Vector42 a, Vector42 b ) => 
      eps.Equals( a.X, b.X ) && eps.Equals( a.Y, b.Y ) && eps.Equals( a.Z, b.Z ) && eps.Equals( a.W, b.W );

  public int GetHashCode( Vector42 v ) {
      return eps.GetHashCode( v.X ) ^ eps.GetHashCode( v.Y ) ^ eps.GetHashCode( v.Z ) ^ eps.GetHashCode( v.W );
  }
}
