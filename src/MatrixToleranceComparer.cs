/*
 * Compares 3x3 matrices element by element, routing every scalar comparison and hash through one
 * DoubleTolerance built from the constructor's tolerance (default 1e-6).
 */
using System.Collections.Generic;

/// <summary>
/// Equality comparer for <see cref="Matrix3"/>, which uses given tolerance.
/// </summary>
internal sealed class MatrixToleranceComparer : IEqualityComparer<Matrix3>
{
    readonly DoubleTolerance Comparer;

    public MatrixToleranceComparer(double tolerance = 1e-6)
    {
        Comparer = new DoubleTolerance(tolerance);
    }

    public double GetTolerance() { return Comparer.GetTolerance(); }

    public bool Equals(Matrix3 a, Matrix3 b)
    {
        return ElementsEqual(ref a, ref b);
    }

    public bool ElementsEqual(ref Matrix3 a, ref Matrix3 b)
    {
        // Returns false at the first of the nine element pairs that the tolerance comparer
        // rejects.
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                if (!Comparer.Equals(a[r, c], b[r, c]))
                    return false;
        return true;
    }

    public int GetHashCode(Matrix3 q)
    {
        var hash = 0;
        // XOR of the element hashes ignores position, so a matrix and its transpose hash alike.
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                hash ^= Comparer.GetHashCode(q[r, c]);
        return hash;
    }
}
