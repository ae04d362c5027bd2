/*
 * Stores an array of FixedValue as a single-frame grayscale PNG and reads it back, using WPF
 * imaging. The compression transform turns values into raw pixel bytes and back, and its transform
 * id selects the depth: 8 means Gray8 and any other id means Gray16. Writing encodes into a pooled
 * buffer, wraps it as a bitmap and saves the PNG to the writer's stream. Reading takes exactly the
 * given byte count, decodes the PNG, and checks the frame count, size and bits per pixel against
 * the configured frame before copying pixels. The pixel bytes are then decoded into the caller's
 * array, and pooled buffers go back to the pool.
 */
using System.IO;
using System.Windows.Media.Imaging;
using BitmapFrame = System.Windows.Media.Imaging.BitmapFrame;
using PixelFormats = System.Windows.Media.PixelFormats;

internal sealed class GrayscalePngCodec : ISerializableScan
{
	private readonly Size3 frameSize;

	private readonly CompressionTransform compression;

	private readonly IArrayPool<byte> bufferPool;

	public GrayscalePngCodec(Size3 size, CompressionTransform transform, IArrayPool<byte> buffers)
	{
		frameSize = size;
		compression = transform;
		bufferPool = buffers;
	}

	public BlockKind GetBlockKind()
	{
		// The block kind combines the transform id with the PNG flag, so the id travels with each
		// block.
		return WriterFactory.Pack(compression.GetTransformId(), ConversionFlags.Png);
	}

	public void WriteBody(FixedValue[] data, BinaryWriter writer)
	{
		int capacity = compression.GetByteCount(data.Length);
		byte[] array = bufferPool.RentExact(capacity);
		compression.Encode(data, array);
		// Row stride is width times bits per pixel over 8, e.g. a 640-wide Gray16 frame gives 640
		// * 16 / 8 = 1280 bytes per row.
		var format = compression.GetTransformId() == 8 ? PixelFormats.Gray8 : PixelFormats.Gray16;
		var bitmapSource = BitmapSource.Create(frameSize.GetWidth(), frameSize.Height, 150.0, 150.0, format, null, array,
			frameSize.GetWidth() * format.BitsPerPixel / 8);
		new PngBitmapEncoder
		{
			Frames =
			{
				BitmapFrame.Create(bitmapSource)
			}
		}.Save(writer.BaseStream);

		bufferPool.Return(array);
	}

	public void ReadBody(BinaryReader reader, int length, FixedValue[] values)
	{
		byte[] array = bufferPool.RentExact(length);
		// A single Read that returns fewer than length bytes is treated as corrupt input.
		if (reader.Read(array, 0, length) != length)
		{
			throw new InvalidDataException();
		}

		byte[] array2;
		using (MemoryStream stream = new MemoryStream(array, 0, length, false))
		{
			PngBitmapDecoder pngBitmapDecoder = new PngBitmapDecoder(stream, BitmapCreateOptions.None,
				BitmapCacheOption.None);
			// Anything other than exactly one frame is rejected before pixels are touched.
			if (pngBitmapDecoder.Frames.Count != 1)
			{
				throw new InvalidDataException();
			}

			BitmapFrame bitmapFrame = pngBitmapDecoder.Frames[0];
			var format = compression.GetTransformId() == 8 ? PixelFormats.Gray8 : PixelFormats.Gray16;
			// The depth is compared by bits per pixel only, so a decoded format with the expected
			// bit count passes this check.
			if (bitmapFrame.PixelWidth != frameSize.GetWidth() || bitmapFrame.PixelHeight != frameSize.Height ||
				bitmapFrame.Format.BitsPerPixel != format.BitsPerPixel)
			{
				throw new InvalidDataException();
			}

			// The pixel buffer is sized from the caller's value count, not from the PNG, so
			// values.Length must match the frame dimensions.
			int num = compression.GetByteCount(values.Length);
			array2 = bufferPool.RentExact(num);
			bitmapFrame.CopyPixels(
				new System.Windows.Int32Rect(0, 0, frameSize.GetWidth(), frameSize.Height),
				array2, frameSize.GetWidth() * format.BitsPerPixel / 8, 0);
			compression.Decode(array2, values);
			bufferPool.Return(array2);
		}

		bufferPool.Return(array);
	}
}
