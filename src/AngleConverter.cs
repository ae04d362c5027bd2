/*
 * Extension helpers on doubles and integers for angle work: interpolation, tolerance comparison,
 * clamping, domain-guarded inverse trigonometry, degree and radian conversion, and a bell-shaped
 * weighting curve. The members do not depend on each other and keep no state, so callers may use
 * them in any order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using static System.Math;

internal static class AngleConverter
{
    #region Scalar functions

    /// <summary>
    /// Blended transformation
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static double Lerp(this double source, double destination, double amount)
    {
        // The endpoints are weighted by 1 - amount and amount, so 0 gives source and 1 gives
        // destination; amount is not limited, e.g. source 10, destination 20, amount 0.25 gives
        // 12.5 and amount 2 gives 30.
        return (1 - amount) * source + amount * destination;
    }

    /// <summary>
    /// Float distance check
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static bool Approx(this double value, double other, double epsilon)
    {
        // The bound is inclusive: 2 and 2.5 with epsilon 0.5 count as approximately equal.
        return Math.Abs(value - other) <= epsilon;
    }

    /// <summary>
    /// Float distance check with potentially <c>null</c> values, <c>null</c> counts as equal.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static bool Approx(this double? value, double? other, double epsilon)
    {
        // Two nulls count as equal and one null against a value does not; the epsilon test runs
        // only when both values are present.
        if (!value.HasValue)
        {
            return !other.HasValue;
        }
        else if (!other.HasValue)
        {
            return false;
        }

        return Math.Abs(value.Value - other.Value) <= epsilon;
    }


    /// <summary>
    /// Clamp
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static double Clamp(this double value, double min, double max)
    {
        return value < min ? min : value > max ? max : value;
    }
    /// <summary>
    /// Clamp
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static int Clamp(this int value, int min, int max)
    {
        return value < min ? min : value > max ? max : value;
    }
    /// <summary>
    /// Clamp
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static long Clamp(this long value, long min, long max)
    {
        return value < min ? min : value > max ? max : value;
    }

    /// <summary>
    /// Safe <c>acos</c> (arccosine), resolves <c>NaN</c> for values &gt; 1 or &lt; -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static double SafeAcos(this double re)
    {
        // Inputs at or past the domain edges map to the limits of acos, so 1.0000001 from rounding
        // gives 0 and -3 gives π.
        if (re >= 1)
            return 0;
        if (re <= -1)
            return PI;

        return Acos(re);
    }

    /// <summary>
    /// Safe <c>asin</c> (arcsine), resolves <c>NaN</c> for values &gt; 1 or &lt; -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static double SafeAsin(this double re)
    {
        // Values of 1 or more give π/2, and values of -1 or less give -π/2.
        if (re >= 1)
            return Math.PI / 2;
        if (re <= -1)
            return -Math.PI / 2;

        return Math.Asin(re);
    }

    /// <summary>
    /// Degrees from radians
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static double ToDegrees(this double rads)
    {
        // Example: π/2 radians gives 90 degrees.
        return rads * 180d / Math.PI;
    }
    /// <summary>
    /// Radians from degrees
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static double ToRadians(this double deg) {
        return deg * Math.PI / 180d;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static double Logistic(this double parameter) {
        // Computes exp(-x²/2), which is 1 at zero and about 0.607 at ±1, and falls toward 0 as |x|
        // grows; x and -x give the same result.
        return Math.Exp(-parameter * parameter / 2.0);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static double Logistic(this double parameter,
        double amplitude, double offset, double compression) {
        // The input is shifted by offset and scaled by compression, so the peak of height
        // amplitude sits at offset and compression sets the width; e.g. parameter 3, offset 1,
        // compression 2 gives normalized 1 and about 0.607 × amplitude.
        double normalized = (parameter - offset) / compression;
        return amplitude * Math.Exp(-normalized * normalized / 2.0);
    }
    #endregion
}
