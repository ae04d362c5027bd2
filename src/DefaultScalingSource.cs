internal sealed class DefaultScalingSource 
    : CompressionTransform
{
    private readonly int m_Width;

    public DefaultScalingSource( int width = 1)
    {
        m_Width = width;
    }

    /// <summary>
    /// Widths 4, 2 and 1 give 14, 15 and 16, the codec numbers WriterFactory.CreateCodec maps back
    /// to these widths.
    /// </summary>
    public int GetTransformId()
    {
        switch (m_Width)
        {
            case 4:
                return 14;
            case 2:
                return 15;
            default:
                return 16;
        }
    }
    
    public int GetByteCount( int value)
    {
        return 2 * value;
    }

    /// <summary>
    /// Two bytes per value, low byte first: the thousandths times the width, capped at 65535, and
    /// 0 for a value that is not set.
    /// </summary>
    public void Encode( FixedValue[] values, byte[] output)
    {
        for (int i = 0; i < values.Length; i++)
        {
            int scaled = values[i].IsValid ? System.Math.Min(values[i].Thousandths * m_Width, 65535) : 0;
            output[2 * i] = (byte)scaled;
            output[2 * i + 1] = (byte)(scaled >> 8);
        }
    }

    public void Decode( byte[] input, FixedValue[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            int scaled = input[2 * i] | (input[2 * i + 1] << 8);
            values[i].Thousandths = (ushort)(scaled / m_Width);
        }
    }
}
