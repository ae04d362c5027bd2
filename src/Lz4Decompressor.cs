using System;

sealed class Lz4Decompressor : IBlockDecompressor
{
	public string Name
	{
		get
		{
			return StringTable.Resolve(1922791274);
		}
	}

	public bool CanDecompressInPlace()
	{
		return false;
	}

	public int Decompress(byte[] source, byte[] destination, int sourceStart = 0, int sourceLength = int.MaxValue, int destinationStart = 0)
	{
		// The length is clamped to the bytes left after sourceStart. For a 100-byte source with
		// start 90 it becomes 10, and a start past the end gives 0.
		sourceLength = Math.Min(sourceLength, Math.Max(0, source.Length - sourceStart));

		if (sourceLength == 0)
		{
			return 0;
		}

		// The helper is chosen by process bitness. IntPtr.Size is 4 in a 32-bit process.
		int decompressedBytes = IntPtr.Size == 4
			? Lz4Codec.Decompress(source, sourceStart, sourceLength, destination, destinationStart, destination.Length - destinationStart, false)
			: Lz4Codec.DecompressWide(source, sourceStart, sourceLength, destination, destinationStart, destination.Length - destinationStart, false);

		// A negative count signals failure.
		if (decompressedBytes < 0)
		{
			throw new ArgumentException(StringTable.Resolve(1922790974));
		}

		return decompressedBytes;
	}

	public void DecompressExact(byte[] source, byte[] destination)
	{
		// An empty source is valid only with an empty destination.
		if (source.Length == 0)
		{
			if (destination.Length != 0)
				throw new ArgumentOutOfRangeException(StringTable.Resolve(1922791344));

			return;
		}

		int decompressedBytes = IntPtr.Size == 4
			? Lz4Codec.Decompress(source, 0, source.Length, destination, 0, destination.Length, true)
			: Lz4Codec.DecompressWide(source, 0, source.Length, destination, 0, destination.Length, true);

		// The output must fill the destination exactly.
		if (decompressedBytes != destination.Length)
			throw new ArgumentException(StringTable.Resolve(1922791327));
	}
}
