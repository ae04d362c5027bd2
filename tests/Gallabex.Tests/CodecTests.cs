using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

public class CodecTests
{
	[Fact]
	public void DeflateCodecCompressesABlockThatInflatesBack()
	{
		byte[] input = Enumerable.Range(0, 1000).Select(i => (byte)(i % 7)).ToArray();
		IBlockCompressor codec = new DeflateCodec();
		var output = new byte[codec.GetMaxCompressedLength(input.Length)];

		int length = codec.Compress(input, output, 0, input.Length, 0);

		Assert.InRange(length, 1, input.Length - 1);
		using (var inflate = new DeflateStream(new MemoryStream(output, 0, length), CompressionMode.Decompress))
		using (var result = new MemoryStream())
		{
			inflate.CopyTo(result);
			Assert.Equal(input, result.ToArray());
		}
	}

	[Fact]
	public void KeyValueFileReadsBackWhatItWrites()
	{
		var pairs = new Dictionary<string, string> { { "a", "b=c" }, { "key", "" } };
		var writer = new StringWriter();

		KeyValueFile.WriteKeyValues(writer, pairs);
		var read = KeyValueFile.ReadKeyValues(new StringReader("\n" + writer));

		Assert.Equal(pairs, read);
	}

	[Fact]
	public void KeyValueFileRejectsALineWithoutEquals()
	{
		Assert.Throws<System.FormatException>(() => KeyValueFile.ReadKeyValues(new StringReader("a = b\nnot a pair\n")));
	}
}
