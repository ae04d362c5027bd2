/// <summary>
/// Compares doubles approximately, either within an absolute tolerance of 2^-49 or to a given
/// number of decimal digits scaled by the values' magnitude. The public comparers take the
/// difference as a separate argument, and the short overloads pass value minus other. An infinity
/// equals only the same infinity, and NaN never compares equal.
/// </summary>
internal static class DoubleComparison
{
    public static readonly double AbsoluteTolerance = System.Math.Pow(2, -49);
    public static readonly double NearZeroThreshold = System.Math.Pow(2, -53);
    public static int GetDecimalExponent(this double value)
    {
        // Zero is mapped to 0 because log10 of zero is negative infinity.
        if (value.Equals(0)) return 0;
        var x = System.Math.Log10(System.Math.Abs(value));
        int floor = (int) System.Math.Truncate(x);
        // Truncate rounds toward zero, so negative non-integer logs are stepped down to the floor.
        // For example, 0.05 gives log -1.30, truncated to -1 and then lowered to -2, while 250
        // gives 2.
        if (x < 0 && floor != x) --floor;
        return floor;
    }
    public static bool IsApproximatelyEqual(this double value, double other) { return ((value).IsApproximatelyEqualWithin((other), ((value) - (other)), (AbsoluteTolerance))); }
    public static bool IsApproximatelyEqualWithin(this double value, double other, double difference, double tolerance)
    {
         if ((double.IsInfinity((value)) || (double.IsInfinity((other)))))
                {
                    return value == other;
                }
        else if ((double.IsNaN(value)) || (double.IsNaN(other)))
        {
            return false;
        }
        else
        {
            return (System.Math.Abs((difference)) < (tolerance));
        }
    }
    public static bool IsEqualToDecimalPlaces(this double value, double other, int digits) { return ((value).IsEqualToSignificantDigits((other), ((value) - (other)), (digits))); }
    public static bool IsEqualToSignificantDigits(this double value, double other, double difference, int digits)
    {
         if ((digits) < 0)
        {
            throw new System.ArgumentOutOfRangeException(StringTable.Resolve(1922770984));
        }

        if ((double.IsNaN(value)) || (double.IsNaN(other)))
        {
            return false;
        }

        if ((double.IsInfinity(value)) || (double.IsInfinity(other)))
        {
            return value == other;
        }

        if (value.Equals(other))
        {
            return true;
        }

        if ((System.Math.Abs(value) < NearZeroThreshold) || (System.Math.Abs(other) < NearZeroThreshold))
        {
            // Near zero, digits acts as decimal places. For example, digits 3 requires a
            // difference under 0.0005.
            return (System.Math.Abs((difference)) < (System.Math.Pow(10, (-(digits)))) / 2);
        }
        var l_exp = (value).GetDecimalExponent();
        var r_exp = (other).GetDecimalExponent();
        var m = System.Math.Max(l_exp, r_exp);
        // Exponents more than one apart mean the magnitudes differ by roughly tenfold or more, so
        // the values are never equal here.
        if (m > System.Math.Min(l_exp, r_exp) + 1) return false;
        // For example, 123.42 and 123.44 with digits 3 both have exponent 2, so the bound is
        // 10^-1/2 = 0.05. Their difference of 0.02 passes.
        return (System.Math.Abs((difference)) < (System.Math.Pow(10, (m - digits))) / 2);
    }
}
