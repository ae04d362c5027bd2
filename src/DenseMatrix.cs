/// <summary>
/// Stores a rows-by-columns matrix of doubles in one row-major array and offers copying, identity,
/// column extraction, transpose, element-wise addition and subtraction, scalar, matrix and vector
/// products, and inversion. The public operations return new matrices. Only the indexer setter,
/// SwapRows and the private row helpers change an instance in place. Inverse runs Gauss-Jordan
/// elimination with partial pivoting on a copy, applying each row operation to that copy and to an
/// identity matrix in lockstep. Callers are responsible for passing compatible dimensions.
/// </summary>
internal sealed class DenseMatrix
{
    private int rows;
    private int columns;
    /// <summary>
    /// Row-major storage of length rows * columns. Entry (i, j) is at index i * columns + j, so in
    /// a 2x3 matrix entry (1, 2) is at index 1 * 3 + 2 = 5.
    /// </summary>
    private double[] values;

    /// <summary>
    /// Create a matrix with the given number of rows and columns
    /// </summary>
    /// <param name="rowCount"></param>
    /// <param name="columnCount"></param>
    public DenseMatrix(int rowCount, int columnCount)
    {
        rows = rowCount;
        columns = columnCount;
        // All entries start at zero, which Identity relies on when it sets only the diagonal.
        values = new double[rowCount * columnCount];
    }

    /// <summary>
    /// Create a copy of the given matrix
    /// </summary>
    /// <param name="matrix"></param>
    public DenseMatrix(DenseMatrix matrix)
    {
        rows = matrix.rows;
        columns = matrix.columns;
        int count = rows * columns;
        // Gets its own array filled element by element, so later changes to either matrix do not
        // affect the other.
        values = new double[count];
        for (int index = 0; index < count; index++)
        {
            values[index] = matrix.values[index];
        }
    }

    /// <summary>
    /// Number of rows of the matrix
    /// </summary>
    /// <returns></returns>
    public int GetRows()
    {
        return rows;
    }

    /// <summary>
    /// Number of columns of the matrix
    /// </summary>
    /// <returns></returns>
    public int GetColumns()
    {
        return columns;
    }

    public double this[int i, int j]
    {
        get { return values[i * columns + j]; }
        set { values[i * columns + j] = value; }
    }

    /// <summary>
    /// Identity matrix of size n
    /// </summary>
    /// <returns></returns>
    public static DenseMatrix Identity(int n)
    {
        DenseMatrix identity = new DenseMatrix(n, n);
        for (int index = 0; index < n; index++)
        {
            identity.values[index * n + index] = 1;
        }

        return identity;
    }

    /// <summary>
    /// Extract a column from the matrix
    /// </summary>
    /// <param name="j"></param>
    public DoubleVector GetColumn(int j)
    {
        // The vector has one entry per row, and j picks which column is copied into it.
        DoubleVector column = new DoubleVector(GetRows());
        for (int row = 0; row < GetRows(); row++)
        {
            column[row] = this[row, j];
        }

        return column;
    }

    /// <summary>
    /// Invert a matrix
    /// </summary>
    public DenseMatrix Inverse()
    {
        // The elimination works on a copy so this matrix is left unchanged. Result starts as the
        // identity so that the same row operations turn it into the inverse. Both loops use rows
        // as the size, so the matrix must be square.
        DenseMatrix work = new DenseMatrix(this);
        DenseMatrix result = Identity(rows);
        for (int col = 0; col < rows; col++)
        {
            // Starting below zero lets the first candidate always become the pivot, so pivot is a
            // row in [col, rows) even when every candidate is zero.
            double maxValue = -1;
            int pivot = 0;
            // Only rows from col down are searched, because the rows above already hold finished
            // pivots. Example: for [[0, 2], [1, 0]], column 0 picks row 1 and the rows are
            // swapped. Column 1 then scales row 1 by 1/2, and the result is [[0, 1], [0.5, 0]].
            for (int row = col; row < rows; row++)
            {
                double absValue = System.Math.Abs(work.values[row * columns + col]);
                if (absValue > maxValue)
                {
                    maxValue = absValue;
                    pivot = row;
                }
            }

            if (pivot != col)
            {
                // Both matrices swap the same rows so that result keeps recording every row
                // operation applied to work.
                work.SwapRows(pivot, col);
                result.SwapRows(pivot, col);
            }

            // Scaling turns the pivot into 1. In work the scaling starts at col because entries
            // left of the pivot are already zero, while result is scaled across its full row.
            double factor = 1 / work.values[col * columns + col];
            work.ScaleRow(col, factor, col);
            result.ScaleRow(col, factor, 0);
            for (int row = 0; row < rows; row++)
            {
                if (row != col)
                {
                    // The factor is read before the row changes. Adding it times the normalized
                    // pivot row zeroes entry (row, col) above and below the pivot alike, which
                    // makes the finished work matrix the identity.
                    factor = -work.values[row * columns + col];
                    work.AddScaledRow(row, col, factor, col);
                    result.AddScaledRow(row, col, factor, 0);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Swap rows
    /// </summary>
    /// <param name="i"></param>
    /// <param name="j"></param>
    public void SwapRows(int i, int j)
    {
        int first = i * columns;
        int second = j * columns;
        for (int col = 0; col < columns; col++)
        {
            double temp = values[first + col];
            values[first + col] = values[second + col];
            values[second + col] = temp;
        }
    }

    /// <summary>
    /// Multiplies the entries of one row, from startColumn to the last column, by factor in place.
    /// </summary>
    private void ScaleRow(int row, double factor, int startColumn)
    {
        int offset = row * columns;
        for (int index = offset + startColumn; index < offset + columns; index++)
        {
            values[index] = factor * values[index];
        }
    }

    /// <summary>
    /// Adds factor times row sourceRow to row targetRow, in place, for columns from startColumn
    /// onward.
    /// </summary>
    private void AddScaledRow(int targetRow, int sourceRow, double factor, int startColumn)
    {
        int target = targetRow * columns;
        int source = sourceRow * columns;
        for (int col = startColumn; col < columns; col++)
        {
            values[target + col] += factor * values[source + col];
        }
    }

    /// <summary>
    /// Multiplication of matrices
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static DenseMatrix operator *(DenseMatrix a, DenseMatrix b)
    {
        // The result is a.rows by b.columns. a.columns must equal b.rows for each sum to pair
        // matching entries.
        DenseMatrix result = new DenseMatrix(a.rows, b.columns);
        for (int row = 0; row < result.rows; row++)
        {
            int aOffset = row * a.columns;
            int resultOffset = row * result.columns;
            for (int col = 0; col < result.columns; col++)
            {
                double sum = 0;
                // bIndex walks down column col of b by stepping b.columns each time, so for step k
                // it points at entry (k, col). With b three columns wide and col 1, it visits 1,
                // 4, 7.
                int bIndex = col;
                for (int k = 0; k < a.columns; k++)
                {
                    sum += a.values[aOffset + k] * b.values[bIndex];
                    bIndex += b.columns;
                }

                result.values[resultOffset + col] = sum;
            }
        }

        return result;
    }

    /// <summary>
    /// Multiplication onto vector
    /// </summary>
    /// <param name="a"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    public static DoubleVector operator *(DenseMatrix a, DoubleVector v)
    {
        // The result has a.rows entries, and v must have at least a.columns entries.
        DoubleVector result = new DoubleVector(a.rows);
        for (int row = 0; row < a.rows; row++)
        {
            int offset = row * a.columns;
            double sum = 0;
            for (int col = 0; col < a.columns; col++)
            {
                sum += a.values[offset + col] * v[col];
            }

            result[row] = sum;
        }

        return result;
    }

    /// <summary>
    /// Multiplication onto constant
    /// </summary>
    /// <param name="a"></param>
    /// <param name="factor"></param>
    /// <returns></returns>
    public static DenseMatrix operator *(DenseMatrix a, double factor)
    {
        DenseMatrix result = new DenseMatrix(a.rows, a.columns);
        for (int row = 0; row < result.rows; row++)
        {
            for (int col = 0; col < result.columns; col++)
            {
                result[row, col] = a[row, col] * factor;
            }
        }

        return result;
    }

    /// <summary>
    /// Addition of matrices
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static DenseMatrix operator +(DenseMatrix a, DenseMatrix b)
    {
        DenseMatrix result = new DenseMatrix(a.rows, b.columns);
        for (int row = 0; row < result.rows; row++)
        {
            for (int col = 0; col < result.columns; col++)
            {
                result[row, col] = a[row, col] + b[row, col];
            }
        }

        return result;
    }

    /// <summary>
    /// Subtraction of matrices
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static DenseMatrix operator -(DenseMatrix a, DenseMatrix b)
    {
        DenseMatrix result = new DenseMatrix(a.rows, b.columns);
        for (int row = 0; row < result.rows; row++)
        {
            for (int col = 0; col < result.columns; col++)
            {
                result[row, col] = a[row, col] - b[row, col];
            }
        }

        return result;
    }

    /// <summary>
    /// A string representation of the matrix
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // Writes rows as nested braces with comma separators, and formats every entry as 000.0000
        // under the current culture. Where that culture uses a period as decimal separator, the
        // 2x2 identity gives {{001.0000,000.0000},{000.0000,001.0000}}.
        string text = @"{";
        for (int row = 0; row < rows; row++)
        {
            if (row != 0)
            {
                text += @",";
            }

            text += @"{";
            for (int col = 0; col < columns; col++)
            {
                if (col != 0)
                {
                    text += @",";
                }

                text += string.Format(@"{0:000.0000}", this[row, col]);
            }

            text += @"}";
        }

        text += @"}";
        return text;
    }

    public DenseMatrix Clone()
    {
        // Gives the same result as the copy constructor: a new matrix of the same size with its
        // own copy of the values.
        DenseMatrix matrix = new DenseMatrix(GetRows(), GetColumns());
        for (int index = 0; index < values.Length; ++index)
        {
            matrix.values[index] = values[index];
        }

        return matrix;
    }

    /// <summary>
    /// Transpose of the matrix
    /// </summary>
    /// <returns></returns>
    public DenseMatrix Transpose()
    {
        // The result is columns by rows, and entry (row, col) moves to (col, row), so a 2x3 matrix
        // becomes 3x2.
        DenseMatrix result = new DenseMatrix(GetColumns(), GetRows());
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < columns; ++col)
            {
                result[col, row] = this[row, col];
            }
        }

        return result;
    }
}
