using System;

internal sealed class BinaryPatternSearch : IDataCodec
{
	#region Überschriebene Funktionen

	public string Name
	{
		get
		{ return StringTable.Resolve(1922791264); }
	}
	#endregion

	#region Funktionen

	public bool IsValid() => false;

	public int TransformValue(int pos) => ByteSearchHelper.GetMaxCompressedLength(pos);

	public int ProcessBlock(byte[] source, byte[] pattern, int startPos = 0, int maxToSearch = int.MaxValue, int patternOffset = 0)
	{
		// Limits the search to the bytes left after startPos. A startPos at or past the end gives
		// 0 and returns early.
		maxToSearch = Math.Min(maxToSearch, Math.Max(0, source.Length - startPos));

		if (maxToSearch == 0)
		{ return 0; }

		// Chooses the 32-bit or 64-bit helper by pointer size. Both receive the pattern from
		// patternOffset to its end.
		int result = IntPtr.Size == 4
			? ByteSearchHelper.CompressBytes(source, startPos, maxToSearch, pattern, patternOffset, pattern.Length - patternOffset)
			: ByteSearchHelper.CompressBytesWide(source, startPos, maxToSearch, pattern, patternOffset, pattern.Length - patternOffset);

		// A negative helper result becomes an exception, so callers only ever receive non-negative
		// values.
		if (result < 0)
		{ throw new ArgumentException(StringTable.Resolve(1922791415)); }

		return result;
	}
	#endregion
}
