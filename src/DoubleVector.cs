/*
 * Provides a fixed-length vector of doubles with indexed access, a copying constructor, a
 * zero-filled factory and a text form. The length is set at construction and never changes, and
 * the backing array always holds exactly that many elements.
 */
using System;

internal sealed class DoubleVector
{
    /// <summary>
    /// Kept alongside the array and used as the loop bound in ToString and the copy length in the
    /// copying constructor.
    /// </summary>
    private int length;
    private double[] values;
    public DoubleVector(int length)
    {
        this.length = length;
        values = new double[length];
    }
    /// <summary>
    /// Allocates a new array and copies into it, so writes to either vector afterwards do not
    /// affect the other.
    /// </summary>
    public DoubleVector(DoubleVector other)
    {
        length = other.length;
        values = new double[length];
        Array.Copy(other.values, values, length);
    }
    public int GetLength()
    {
        DoubleVector @this = this;
        int result = @this.length;
        return result;
    }
    /// <summary>
    /// Reads and writes the backing array directly, so an index below 0 or at or above the length
    /// throws IndexOutOfRangeException.
    /// </summary>
    public double this[int index]
    {
        get
        {
            return values[index];
        }
        set
        {
            values[index] = value;
        }
    }
    public static DoubleVector CreateZeroed(int length)
    {
        DoubleVector vector = new DoubleVector(length);
        for (int i = 0; i < length; i++)
        {
            vector.values[i] = 0.0;
        }
        return vector;
    }
    /// <summary>
    /// Builds an opening marker, then each element formatted with a looked-up pattern, with a
    /// separator placed before every element except the first, then a closing marker; an empty
    /// vector yields just the two markers.
    /// </summary>
    public override string ToString()
    {
        string text = StringTable.Resolve(1922771231);
        for (int i = 0; i < this.length; i++)
        {
            if (i != 0)
            {
                text += StringTable.Resolve(1922795229);
            }
            text += string.Format(StringTable.Resolve(1922818133), new object[]
            {
                this[i]
            });
        }
        text += StringTable.Resolve(1922771223);
        return text;
    }
}
