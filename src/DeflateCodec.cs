using System;
using System.IO;
using System.IO.Compression;

internal sealed class DeflateCodec : IBlockCompressor
{
	public string Name => StringTable.Resolve(1922791252);

	public bool CanCompressInPlace() => false;

	/// <summary>
	/// Upper bound on compressed size: n + ceil(n/8) + ceil(n/64) + 11. For n = 100 this gives 100
	/// + 13 + 2 + 11 = 126.
	/// </summary>
	public int GetMaxCompressedLength(int uncompressedStreamLength) => uncompressedStreamLength + ((uncompressedStreamLength + 7) >> 3) + ((uncompressedStreamLength + 63) >> 6) + 11;

	public int Compress(byte[] byteArrayInput, byte[] byteArrayOutput, int byteArrayInputOffset = 0, int byteArrayInputLength = Int32.MaxValue, int byteArrayOutputOffset = 0)
	{
		int maxLength = Math.Min(byteArrayInputLength, Math.Max(0, byteArrayInput.Length - byteArrayInputOffset));
		if (maxLength == 0) return 0;

		// The stream cannot grow past the given array. Output that does not fit throws instead of
		// being truncated.
		using (var stream = new MemoryStream(byteArrayOutput, byteArrayOutputOffset, byteArrayOutput.Length - byteArrayOutputOffset))
		{
			// The stream is left open so its position, the compressed length, can be read after
			// disposing the deflate stream flushes the final block.
			using (var deflateStream = new DeflateStream(stream, CompressionLevel.Optimal, true))
			{
				deflateStream.Write(byteArrayInput, byteArrayInputOffset, maxLength);
			}

			return (int)(stream.Position);
		}
	}
}
