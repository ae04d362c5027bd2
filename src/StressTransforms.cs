/*
 * Maps each AxisChoice to the vector component it concerns: A to Z, B to Y and C to X, as
 * ZeroComponent, AbsoluteComponent and SetUnitComponent show. SelectComponentPair gives the two
 * components that remain, and ComputeShearComponent builds on it to return a signed in-plane
 * value. Each operation has a ref overload that does the work, plus by-value or returning
 * overloads that forward to it. Any other AxisChoice value throws ArgumentOutOfRangeException.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

/// <summary>
/// Axis-related component operations on vectors.
/// </summary>
internal static class StressTransforms
{
  #region Output

  /// <summary>
  /// Returns the two components of the vector that remain when the component of the given axis is left out.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void SelectComponentPair(this AxisChoice axis, ref Vector32 vector, out Point2D pair)
  {
    // For A the pair is (X, Y), for B it is (X, Z), and for C it is (Z, Y), so Z comes first for
    // C.
    pair = default(Point2D);
    switch (axis)
    {
      case AxisChoice.A:
        pair.X = vector.X;
        pair.Y = vector.Y;
        return;
      case AxisChoice.B:
        pair.X = vector.X;
        pair.Y = vector.Z;
        return;
      case AxisChoice.C:
        pair.X = vector.Z;
        pair.Y = vector.Y;
        return;
      default:
        throw new ArgumentOutOfRangeException(StringTable.Resolve(1922773273));
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Point2D SelectComponentPair(this AxisChoice axis, ref Vector32 vector)
  {
    Point2D pair;
    SelectComponentPair(axis, ref vector, out pair);
    return pair;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  [Pure]
  public static Point2D SelectComponentPair(this AxisChoice axis, Vector32 vector)
  {
    // The parameter is a local copy, so passing it by ref leaves the caller's vector untouched.
    Point2D pair;
    SelectComponentPair(axis, ref vector, out pair);
    return pair;
  }

  /// <summary>
  /// Returns a copy of the vector with the component of the given axis set to zero.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void ZeroComponent(this AxisChoice axis, ref Vector32 vector, out Vector32 result)
  {
    // Only result is written; the input vector stays as it was.
    result = new Vector32(vector.ToVector());
    switch (axis)
    {
      case AxisChoice.A:
        result.Z = 0d;
        return;
      case AxisChoice.B:
        result.Y = 0d;
        return;
      case AxisChoice.C:
        result.X = 0d;
        return;
      default:
        throw new ArgumentOutOfRangeException(StringTable.Resolve(1922773262));
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  [Pure]
  public static Vector32 ZeroComponent(this AxisChoice axis, ref Vector32 vector)
  {
    Vector32 result;
    ZeroComponent(axis, ref vector, out result);
    return result;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  [Pure]
  public static Vector32 ZeroComponent(this AxisChoice axis, Vector32 vector)
  {
    Vector32 result;
    ZeroComponent(axis, ref vector, out result);
    return result;
  }

  #endregion

  #region Accessor

  /// <summary>
  /// Returns the magnitude of the axis's own component; axis A on (1, -2, -5) gives 5.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  [Pure]
  public static double AbsoluteComponent(this AxisChoice axis, ref Vector32 vector)
  {
    switch (axis)
    {
      case AxisChoice.A:
        return Math.Abs(vector.Z);
      case AxisChoice.B:
        return Math.Abs(vector.Y);
      case AxisChoice.C:
        return Math.Abs(vector.X);
      default:
        throw new ArgumentOutOfRangeException(StringTable.Resolve(1922773251));
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  [Pure]
  public static double AbsoluteComponent(this AxisChoice axis, Vector32 vector)
  {
    return AbsoluteComponent(axis, ref vector);
  }

  /// <summary>
  /// Clears all components and sets the one of the given axis to 1.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void SetUnitComponent(this AxisChoice axis, ref PlaneEquation unit)
  {
    // All four entries, W included, are cleared first, so only the axis entry can be nonzero
    // afterwards.
    unit.W = 0d;
    unit.Z = 0d;
    unit.Y = 0d;
    unit.X = 0d;
    switch (axis)
    {
      case AxisChoice.A:
        unit.Z = 1d;
        return;
      case AxisChoice.B:
        unit.Y = 1d;
        return;
      case AxisChoice.C:
        unit.X = 1d;
        return;
      default:
        throw new ArgumentOutOfRangeException(StringTable.Resolve(1922773368));
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static double ComputeStressComponent(this AxisChoice axis, ref Vector32 vector)
  {
    // Starts from default and sets the unit for the axis, then dots the vector with it.
    PlaneEquation unit = default(PlaneEquation);
    SetUnitComponent(axis, ref unit);
    return unit.Dot(vector);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  [Pure]
  public static double ComputeStressComponent(this AxisChoice axis, Vector32 vector)
  {
    return ComputeStressComponent(axis, ref vector);
  }

  #endregion

  #region Comparision

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static double ComputeShearComponent(this AxisChoice axis, AxisChoice tangentialAxis, ref Vector32 vector)
  {
    // The unit point marks the tangential direction within the pair. It uses the second slot when
    // the tangential axis is C, or A when the axis is C. Otherwise it uses the first slot.
    Point2D unit = default(Point2D);
    Point2D pair = SelectComponentPair(axis, ref vector);
    if (tangentialAxis == (axis == AxisChoice.C ? AxisChoice.A : AxisChoice.C))
      unit.Y = 1d;

    else
      unit.X = 1d;
    // The magnitude is the distance from the unit point to the pair. The sign comes from the pair
    // component opposite the unit's set slot: with unit (0, 1) it is pair.X. For axis A,
    // tangential C and vector (-3, 4, z), the pair is (-3, 4), the sign term is -3, and the
    // distance is negated.
    return pair.X * unit.Y + pair.Y * unit.X >= 0d ? Point2D.Distance(ref unit, ref pair) :
                                                     -Point2D.Distance(ref unit, ref pair);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  [Pure]
  public static double ComputeShearComponent(this AxisChoice axis, AxisChoice tangentialAxis, Vector32 vector)
  {
    return ComputeShearComponent(axis, tangentialAxis, ref vector);
  }

  #endregion
}
