/*
 * Wraps an LZ4 codec as a block compressor that always needs a separate target buffer.
 */
using System;

internal sealed class Lz4Compressor : IBlockCompressor
{
    public string Name
    {
        get { return StringTable.Resolve(1922791274); }
    }

    public bool CanCompressInPlace()
    {
        return false;
    }

    public int GetMaxCompressedLength(int length)
    {
        return Lz4Codec.GetMaxCompressedLength(length);
    }

    public int Compress(byte[] source, byte[] target, int offset = 0, int count = int.MaxValue, int targetOffset = 0)
    {
        // Clamps count to the bytes after offset. With length 10, offset 4 and the default count,
        // count becomes 6; an offset past the end gives 0 and returns without compressing.
        count = Math.Min(count, Math.Max(0, source.Length - offset));
        if (count == 0)
        {
            return 0;
        }

        // Pointer size picks the 32-bit or wide codec entry, and a negative result becomes an
        // exception.
        int written = IntPtr.Size == 4
            ? Lz4Codec.Compress(source, offset, count, target, targetOffset, target.Length - targetOffset)
            : Lz4Codec.CompressWide(source, offset, count, target, targetOffset, target.Length - targetOffset);
        if (written < 0)
        {
            throw new ArgumentException(StringTable.Resolve(1922791415));
        }
        return written;
    }
}
