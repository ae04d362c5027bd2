using System;

/// <summary>
/// The pass-through codec: it stores the bytes as they are. The writing counterpart of
/// PassThroughDecompressor, which reads under the same name.
/// </summary>
internal sealed class PassThroughCompressor : IBlockCompressor
{
    public string Name => StringTable.Resolve(1922791285);

    /// <summary>
    /// True: copying a block onto itself leaves it in place, so the caller may pass one buffer as
    /// source and target.
    /// </summary>
    public bool CanCompressInPlace() => true;

    public int GetMaxCompressedLength(int length) => length;

    public int Compress(byte[] source, byte[] target, int offset = 0, int count = int.MaxValue, int targetOffset = 0)
    {
        count = Math.Min(count, Math.Max(0, source.Length - offset));
        if (source != target || offset != targetOffset)
        {
            Array.Copy(source, offset, target, targetOffset, count);
        }

        return count;
    }
}
