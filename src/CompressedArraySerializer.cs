using System.IO;

/// <summary>
/// The Verbatim writer: the body is the transform's encoded bytes as they are.
/// </summary>
internal sealed class CompressedArraySerializer : ISerializableScan
{
    private readonly CompressionTransform transform;
    private readonly IArrayPool<byte> bufferPool;

    public CompressedArraySerializer(CompressionTransform transform, IArrayPool<byte> bufferPool)
    {
        this.transform = transform;
        this.bufferPool = bufferPool;
    }

    public BlockKind GetBlockKind()
    {
        return WriterFactory.Pack(transform.GetTransformId(), ConversionFlags.Verbatim);
    }

    public void WriteBody(FixedValue[] values, BinaryWriter writer)
    {
        // A rented buffer may be longer than requested, so only the first size bytes are written.
        int size = transform.GetByteCount(values.Length);
        byte[] buffer = bufferPool.Rent(size);
        transform.Encode(values, buffer);
        writer.Write(buffer, 0, size);
        bufferPool.Return(buffer);
    }

    public void ReadBody(BinaryReader reader, int length, FixedValue[] values)
    {
        int size = transform.GetByteCount(values.Length);
        byte[] buffer = bufferPool.Rent(size);
        if (reader.Read(buffer, 0, size) != size)
        {
            throw new InvalidDataException();
        }
        transform.Decode(buffer, values);
        bufferPool.Return(buffer);
    }
}
