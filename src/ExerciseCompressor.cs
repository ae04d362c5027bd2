/*
 * Writes and reads a block of fixed values as Deflate-compressed bytes. A CompressionTransform
 * converts between values and a raw byte layout, and pooled buffers hold those bytes. The block
 * kind combines the transform's id with the compressed flag, so readers can pick this path.
 */
using System.IO;
using System.IO.Compression;

internal sealed class ExerciseCompressor : ISerializableScan
{
    private readonly CompressionTransform transform;
    private readonly IArrayPool<byte> bufferPool;

    public ExerciseCompressor(CompressionTransform transform, IArrayPool<byte> bufferPool)
    {
        this.transform = transform;
        this.bufferPool = bufferPool;
    }

    public BlockKind GetBlockKind()
    {
        return WriterFactory.Pack(transform.GetTransformId(), ConversionFlags.Compressed);
    }

    public void WriteBody(FixedValue[] values, BinaryWriter writer)
    {
        int size = transform.GetByteCount(values.Length);
        // A rented buffer may be larger than requested, so every encode, write and read uses the
        // exact computed size, not buffer.Length.
        byte[] buffer = bufferPool.Rent(size);
        transform.Encode(values, buffer);
        // The final argument keeps the underlying stream open, and disposing the Deflate stream
        // flushes the remaining compressed data before the writer continues.
        using (DeflateStream deflate = new DeflateStream(writer.BaseStream, CompressionLevel.Optimal, true))
        {
            deflate.Write(buffer, 0, size);
        }
        bufferPool.Return(buffer);
    }

    public void ReadBody(BinaryReader reader, int length, FixedValue[] values)
    {
        // The decompressor may read ahead past the compressed block, so the block's end is noted
        // first and the stream position is restored to it afterwards, leaving the reader at the
        // next block.
        long end = reader.BaseStream.Position + length;
        int size = transform.GetByteCount(values.Length);
        byte[] buffer = bufferPool.Rent(size);
        using (DeflateStream deflate = new DeflateStream(reader.BaseStream, CompressionMode.Decompress, true))
        {
            if (deflate.Read(buffer, 0, size) != size)
            {
                throw new InvalidDataException();
            }
        }
        reader.BaseStream.Position = end;
        transform.Decode(buffer, values);
        bufferPool.Return(buffer);
    }
}
