sealed class PairedStage : CompressionTransform
{
    private readonly FixedValue _first;
    private readonly FixedValue _second;

    public PairedStage(FixedValue first, FixedValue second)
    {
        _first = first;
        _second = second;
    }

    public int GetTransformId()
    {
        return 12;
    }

    /// <summary>
    /// Integer division rounds down: 5 gives 8, and 4 gives 6.
    /// </summary>
    public int GetByteCount(int value)
    {
        return (value * 3 + 1) / 2;
    }

    /// <summary>
    /// Each value becomes a 12-bit code: 0 for a value that is not set, and 1..4095 linearly from
    /// the first to the second bound, clamped to that range. Two codes fill three bytes, low bits
    /// first; an odd last code takes two bytes.
    /// </summary>
    public void Encode(FixedValue[] values, byte[] output)
    {
        int o = 0;
        for (int i = 0; i < values.Length; i += 2)
        {
            int a = ToCode(values[i]);
            output[o++] = (byte)a;
            if (i + 1 < values.Length)
            {
                int b = ToCode(values[i + 1]);
                output[o++] = (byte)((a >> 8) | (b << 4));
                output[o++] = (byte)(b >> 4);
            }
            else
            {
                output[o++] = (byte)(a >> 8);
            }
        }
    }

    public void Decode(byte[] input, FixedValue[] values)
    {
        int o = 0;
        for (int i = 0; i < values.Length; i += 2)
        {
            int b0 = input[o++];
            int b1 = input[o++];
            values[i] = FromCode(b0 | ((b1 & 0x0F) << 8));
            if (i + 1 < values.Length)
            {
                int b2 = input[o++];
                values[i + 1] = FromCode((b1 >> 4) | (b2 << 4));
            }
        }
    }

    private int ToCode(FixedValue value)
    {
        if (!value.IsValid)
        {
            return 0;
        }
        int low = _first.Thousandths;
        int range = _second.Thousandths - low;
        int offset = System.Math.Min(System.Math.Max(value.Thousandths - low, 0), range);
        return range > 0 ? 1 + (offset * 4094 + range / 2) / range : 1;
    }

    /// <summary>
    /// The inverse of ToCode. A range of at most 4094 thousandths comes back exactly.
    /// </summary>
    private FixedValue FromCode(int code)
    {
        FixedValue value = default(FixedValue);
        if (code != 0)
        {
            int low = _first.Thousandths;
            int range = _second.Thousandths - low;
            value.Thousandths = (ushort)(low + ((code - 1) * range + 2047) / 4094);
        }
        return value;
    }
}
