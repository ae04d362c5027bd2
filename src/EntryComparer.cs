/*
 * Compares ResultPair entries as equal when their Primary values match exactly and their Secondary
 * points match within a tolerance that defaults to 1e-06.
 */
using System.Collections.Generic;

internal sealed class EntryComparer : IEqualityComparer<ResultPair>
{
    private readonly TolerantPointComparer _pointComparer;

    public EntryComparer(double tolerance = 1e-06)
    {
        _pointComparer = new TolerantPointComparer(tolerance);
    }

    public double GetTolerance()
    {
        return _pointComparer.GetTolerance();
    }

    public bool Equals(ResultPair x, ResultPair y)
    {
        if (x == null)
        {
            return y == null;
        }
        if (y == null)
        {
            return false;
        }
        return x.Primary == y.Primary && _pointComparer.Equals(x.Secondary, y.Secondary);
    }

    public int GetHashCode(ResultPair obj)
    {
        if (obj == null)
        {
            return 0;
        }
        // A null pair hashes to 0, in line with Equals treating two nulls as equal; otherwise the
        // Primary hash is XORed with the point comparer's hash of Secondary.
        return obj.Primary.GetHashCode() ^ _pointComparer.GetHashCode(obj.Secondary);
    }
}
