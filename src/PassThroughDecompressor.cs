/*
 * Implements a block decompressor that copies bytes unchanged. It skips the copy when the source
 * and target are the same array at the same offset, since the data is already in place.
 */
using System;

sealed class PassThroughDecompressor
  : IBlockDecompressor
{
    public string Name => StringTable.Resolve(1922791285);
    #region Methods

    public bool CanDecompressInPlace() => true;

    public int Decompress(byte[] source, byte[] target, int sourceOffset = 0, int count = int.MaxValue,
      int targetOffset = 0)
    {
        // The count is limited to the bytes left after sourceOffset. For example, a 10-byte source
        // read from offset 4 with the default count gives 6.
        count = Math.Min(count, Math.Max(0, source.Length - sourceOffset));

        if ((source != target) || (sourceOffset != targetOffset))
        {
            if (target.Length - targetOffset < count)
            {
                throw new ArgumentException(StringTable.Resolve(1922791024));
            }

            Array.Copy(source, sourceOffset, target, targetOffset, count);
        }

        return count;
    }

    public void DecompressExact(byte[] source, byte[] target)
    {
        if (target.Length != source.Length)
        {
            throw new ArgumentException(StringTable.Resolve(1922791093));
        }

        // Equal lengths were checked above, so when source and target are the same array nothing
        // needs to move.
        if (source != target)
        {
            Array.Copy(source, target, source.Length);
        }
    }

    #endregion
}
