using System;

internal sealed class Lz4HcCompressor : IBlockCompressor
{
	#region Überschriebene Funktionen

	public string Name
	{
		get
		{ return StringTable.Resolve(1922791264); }
	}
	#endregion

	#region Funktionen

	public bool CanCompressInPlace() => false;

	public int GetMaxCompressedLength(int length) => Lz4Codec.GetMaxCompressedLength(length);

	public int Compress(byte[] source, byte[] target, int offset = 0, int count = int.MaxValue, int targetOffset = 0)
	{
		// Limits the count to the bytes left after offset. An offset at or past the end gives
		// 0 and returns early.
		count = Math.Min(count, Math.Max(0, source.Length - offset));

		if (count == 0)
		{ return 0; }

		// Chooses the 32-bit or 64-bit helper by pointer size. Both receive the target from
		// targetOffset to its end.
		int result = IntPtr.Size == 4
			? Lz4Codec.CompressHC(source, offset, count, target, targetOffset, target.Length - targetOffset)
			: Lz4Codec.CompressHCWide(source, offset, count, target, targetOffset, target.Length - targetOffset);

		// A negative helper result becomes an exception, so callers only ever receive non-negative
		// values.
		if (result < 0)
		{ throw new ArgumentException(StringTable.Resolve(1922791415)); }

		return result;
	}
	#endregion
}
