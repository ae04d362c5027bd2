using System;

/// <summary>
/// A 3×3 matrix of doubles. Multiplying a vector treats it as a column: M * v.
/// </summary>
public struct Matrix3
{
    private readonly double m00, m01, m02;
    private readonly double m10, m11, m12;
    private readonly double m20, m21, m22;

    /// <summary>
    /// The nine elements row by row.
    /// </summary>
    public Matrix3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
    {
        this.m00 = m00;
        this.m01 = m01;
        this.m02 = m02;
        this.m10 = m10;
        this.m11 = m11;
        this.m12 = m12;
        this.m20 = m20;
        this.m21 = m21;
        this.m22 = m22;
    }

    public double this[int row, int column]
    {
        get
        {
            // Row and column must each be 0 to 2; the elements are indexed row by row as row * 3 +
            // column.
            switch (row * 3 + column)
            {
                case 0: return m00;
                case 1: return m01;
                case 2: return m02;
                case 3: return m10;
                case 4: return m11;
                case 5: return m12;
                case 6: return m20;
                case 7: return m21;
                case 8: return m22;
                default: throw new IndexOutOfRangeException();
            }
        }
    }

    public Matrix3 Transpose()
    {
        // For a rotation matrix the transpose is its inverse.
        return new Matrix3(m00, m10, m20, m01, m11, m21, m02, m12, m22);
    }

    public static Vector32 operator *(Matrix3 m, Vector32 v)
    {
        // Example: rows (0,-1,0), (1,0,0), (0,0,1) turn (1,0,0) into (0,1,0).
        return new Vector32(
            m.m00 * v.X + m.m01 * v.Y + m.m02 * v.Z,
            m.m10 * v.X + m.m11 * v.Y + m.m12 * v.Z,
            m.m20 * v.X + m.m21 * v.Y + m.m22 * v.Z);
    }

    public static Matrix3 operator *(Matrix3 a, Matrix3 b)
    {
        // In (a * b) * v, b applies to v first, the same as a * (b * v).
        return new Matrix3(
            a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20,
            a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21,
            a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22,
            a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20,
            a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21,
            a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22,
            a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20,
            a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21,
            a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22);
    }
}
