using System;

sealed class BinaryPatternSearch2 : IChecksumProvider
{
	public string Name
	{
		get
		{
			return StringTable.Resolve(1922791274);
		}
	}

	public bool IsSupported()
	{
		return false;
	}

	public int ComputeChecksum(byte[] source, byte[] destination, int sourceStart = 0, int sourceLength = int.MaxValue, int destinationStart = 0)
	{
		// The length is clamped to the bytes left after sourceStart. For a 100-byte source with
		// start 90 it becomes 10, and a start past the end gives 0.
		sourceLength = Math.Min(sourceLength, Math.Max(0, source.Length - sourceStart));

		if (sourceLength == 0)
		{
			return 0;
		}

		// The helper is chosen by process bitness. IntPtr.Size is 4 in a 32-bit process.
		int deflatedBytes = IntPtr.Size == 4
			? ByteSearchHelper.Decompress(source, sourceStart, sourceLength, destination, destinationStart, destination.Length - destinationStart, false)
			: ByteSearchHelper.DecompressUnchecked(source, sourceStart, sourceLength, destination, destinationStart, destination.Length - destinationStart, false);

		// A negative count signals failure.
		if (deflatedBytes < 0)
		{
			throw new ArgumentException(StringTable.Resolve(1922790974));
		}

		return deflatedBytes;
	}

	public void VerifyChecksum(byte[] source, byte[] destination)
	{
		// An empty source is valid only with an empty destination.
		if (source.Length == 0)
		{
			if (destination.Length != 0)
				throw new ArgumentOutOfRangeException(StringTable.Resolve(1922791344));

			return;
		}

		int deflatedBytes = IntPtr.Size == 4
			? ByteSearchHelper.Decompress(source, 0, source.Length, destination, 0, destination.Length, true)
			: ByteSearchHelper.DecompressUnchecked(source, 0, source.Length, destination, 0, destination.Length, true);

		// The output must fill the destination exactly.
		if (deflatedBytes != destination.Length)
			throw new ArgumentException(StringTable.Resolve(1922791327));
	}
}
