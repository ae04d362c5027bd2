/*
 * Compares double vectors element by element under one DoubleTolerance built from the
 * constructor's tolerance (default 1e-6), and hashes them from that comparer's element hashes.
 */
using System.Collections.Generic;

/// <summary>
/// Equality comparer for <see cref="DoubleVector"/>, which uses given tolerance.
/// </summary>
internal sealed class VectorToleranceComparer : IEqualityComparer<DoubleVector>
{
    readonly DoubleTolerance Comparer;

    public VectorToleranceComparer(double tolerance = 1e-6)
    {
        Comparer = new DoubleTolerance(tolerance);
    }

    public double GetTolerance() { return Comparer.GetTolerance(); }

    public bool Equals(DoubleVector a, DoubleVector b)
    {
        var n = a.GetLength();
        // Vectors of different lengths are never equal, which also keeps b[i] in the loop within
        // bounds.
        if (n != b.GetLength())
            return false;
        for (int i = 0; i < n; i++)
            if (!Comparer.Equals(a[i], b[i]))
                return false;
        return true;
    }

    public int GetHashCode(DoubleVector q)
    {
        var n = q.GetLength();
        var hash = 0;
        // XOR ignores element order, and an empty vector hashes to 0.
        for (int i = 0; i < n; i++)
            hash ^= Comparer.GetHashCode(q[i]);
        return hash;
    }
}
