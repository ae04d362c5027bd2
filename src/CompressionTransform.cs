/// <summary>
/// Packs depth values into bytes and back. GetTransformId is the codec number the block kind
/// records; GetByteCount gives the packed size of count values.
/// </summary>
internal interface CompressionTransform
{
    int GetTransformId();

    int GetByteCount(int count);

    void Encode(FixedValue[] values, byte[] output);

    void Decode(byte[] input, FixedValue[] values);
}
