sealed class IdentityTransform :
  CompressionTransform
{
    private readonly FixedValue start;

    private readonly FixedValue end;

    #region Construction

    public IdentityTransform(FixedValue start, FixedValue end)
    {
        this.start = start;

        this.end = end;
    }

    #endregion

    #region Properties

    public int GetTransformId() => 8;
    #region Methods

    /// <summary>
    /// One byte per value, so the input comes back unchanged for every int, including negatives;
    /// start and end play no part here.
    /// </summary>
    public int GetByteCount(int value)
    {
        return value;
    }

    /// <summary>
    /// Byte 0 stands for a value that is not set. Valid values from start to end map linearly onto
    /// 1..255, rounded to the nearest step; values outside that range are clamped to it.
    /// </summary>
    public void Encode(FixedValue[] values, byte[] output)
    {
        int low = start.Thousandths;
        int range = end.Thousandths - low;
        for (int i = 0; i < values.Length; i++)
        {
            if (!values[i].IsValid)
            {
                output[i] = 0;
                continue;
            }
            int offset = System.Math.Min(System.Math.Max(values[i].Thousandths - low, 0), range);
            output[i] = (byte)(range > 0 ? 1 + (offset * 254 + range / 2) / range : 1);
        }
    }

    /// <summary>
    /// The inverse of Encode. A range of at most 254 thousandths comes back exactly.
    /// </summary>
    public void Decode(byte[] input, FixedValue[] values)
    {
        int low = start.Thousandths;
        int range = end.Thousandths - low;
        for (int i = 0; i < values.Length; i++)
        {
            int code = input[i];
            values[i].Thousandths = code == 0 ? (ushort)0 : (ushort)(low + ((code - 1) * range + 127) / 254);
        }
    }

    #endregion

    #endregion
}
