/*
 * Compares dense matrices cell by cell, treating two doubles as equal when they fall within a
 * tolerance.
 */
using System.Collections.Generic;

internal sealed class ToleranceMatrixComparer : IEqualityComparer<DenseMatrix>
{
    private readonly DoubleTolerance _doubleEq;

    /// <summary>
    /// When no tolerance is given, cells are compared with a tolerance of 1e-06.
    /// </summary>
    public ToleranceMatrixComparer(double epsilon = 1e-06)
    {
        _doubleEq = new DoubleTolerance(epsilon);
    }

    public double GetTolerance()
    {
        return _doubleEq.GetTolerance();
    }

    public bool Equals(DenseMatrix x, DenseMatrix y)
    {
        return ElementsEqual(ref x, ref y);
    }

    public bool ElementsEqual(ref DenseMatrix matX, ref DenseMatrix matY)
    {
        // Row and column counts must match, and the first differing cell ends the loop.
        if (matX.GetRows() != matY.GetRows() || matX.GetColumns() != matY.GetColumns())
            return false;
        for (var i = 0; i < matX.GetRows(); i++)
        {
            for (var j = 0; j < matX.GetColumns(); j++)
            {
                if (!_doubleEq.Equals(matX[i, j], matY[i, j]))
                    return false;
            }
        }
        return true;
    }

    public int GetHashCode(DenseMatrix matrix)
    {
        var hashCode = 0;
        for (var i = 0; i < matrix.GetRows(); i++)
        {
            for (var j = 0; j < matrix.GetColumns(); j++)
            {
                // XOR ignores cell order, so swapping two cells gives the same hash; a matrix with
                // no cells hashes to 0.
                hashCode ^= _doubleEq.GetHashCode(matrix[i, j]);
            }
        }
        return hashCode;
    }
}
