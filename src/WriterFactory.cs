/*
 * Chooses a compression codec and a scan writer for tile views and particle frames. A choice can
 * be given either as an encoding plus a codec number, or as one BlockKind that packs both. The
 * BlockKind overloads call Unpack and then pass the two parts to the explicit overloads. Those
 * build the codec with CreateCodec, then hand it with the buffer pool and the cell grid to the
 * shared CreateWriter, which picks the writer class from the encoding. Any unsupported codec
 * number or encoding throws NotSupportedException.
 */
using System;

static class WriterFactory
{
    public static BlockKind Pack(int number, ConversionFlags encoding)
    {
        int offset = number;
        // The codec number sits in the two lowest decimal digits, so it must be between 0 and 99
        // to round trip. For example, number 15 with an encoding whose value is 2 packs to 215,
        // and Unpack splits that back into 15 and 2. Number 112 with encoding 1 packs to 212,
        // which unpacks wrongly as 12 and 2.
        int scale = 100;

        return (BlockKind)(offset + scale * (int)encoding);
    }

    public static void Unpack(BlockKind encoded, out int number, out ConversionFlags encoding)
    {
        number = (int)encoded % 100;
        encoding = (ConversionFlags)((int)encoded / 100);
    }

    public static CompressionTransform CreateCodec(this TileView view, int encoded)
    {
        CompressionTransform codec;

        switch (encoded)
        {
            case 8:
                // Codec numbers 8 and 12 are supported only for tiles. Both take the view's
                // minTile and maxTile as their bounds.
                codec = new IdentityTransform(view.minTile, view.maxTile);
                break;
            case 12:
                codec = new PairedStage(view.minTile, view.maxTile);
                break;
            case 14:
                // Codec numbers 14, 15 and 16 map to scaling arguments 4, 2 and 1, here and for
                // particle frames.
                codec = new DefaultScalingSource(4);
                break;
            case 15:
                codec = new DefaultScalingSource(2);
                break;
            case 16:
                codec = new DefaultScalingSource(1);
                break;
            default:
                throw new System.NotSupportedException();
        }
        return codec;
    }

    public static CompressionTransform CreateCodec(this ParticleFrame frame, int encoded)
    {
        CompressionTransform codec;

        switch (encoded)
        {
            // Particle frames support only codec numbers 14, 15 and 16. Any other number,
            // including 8 and 12, throws.
            case 14:
                codec = new DefaultScalingSource(4);
                break;
            case 15:
                codec = new DefaultScalingSource(2);
                break;
            case 16:
                codec = new DefaultScalingSource(1);
                break;
            default:
                throw new System.NotSupportedException();
        }
        return codec;
    }

    public static ISerializableScan CreateWriter(CompressionTransform codec, IArrayPool<byte> buffer, ConversionFlags encoding, Size3? grid)
    {
        ISerializableScan writer;

        switch (encoding)
        {
            case ConversionFlags.Verbatim:
                writer = new CompressedArraySerializer(codec, buffer);
                break;
            case ConversionFlags.Interleaved:
                // Only the interleaved writer needs a grid. It throws when the source has no cell
                // grid, while the other encodings ignore the grid.
                if (!grid.HasValue) throw new NotSupportedException();
                writer = new GrayscalePngCodec(grid.Value, codec, buffer);
                break;
            case ConversionFlags.Modulo3:
                writer = new ExerciseCompressor(codec, buffer);
                break;
            default:
                throw new NotSupportedException();
        }

        return writer;
    }

    public static ISerializableScan CreateWriter(this TileView view, ConversionFlags encoding, int encoded, IArrayPool<byte> buffer)
    {
        ISerializableScan writer;

        var codec = view.CreateCodec(encoded);

        writer = CreateWriter(codec, buffer, encoding, view.GetCellGrid());

        return writer;
    }

    public static ISerializableScan CreateWriter(this TileView view, BlockKind kind, IArrayPool<byte> buffer)
    {
        int number;
        ConversionFlags encoding;
        Unpack(kind, out number, out encoding);

        return view.CreateWriter(encoding, number, buffer);
    }

    public static ISerializableScan CreateStreamWriter(this TileView view, IArrayPool<byte> buffer)
    {
        // A stream writer is always the interleaved writer with codec number 15, so the source
        // must have a cell grid.
        return view.CreateWriter(ConversionFlags.Interleaved, 15, buffer);
    }

    public static ISerializableScan CreateWriter(this ParticleFrame frame, ConversionFlags encoding, int encoded, IArrayPool<byte> buffer)
    {
        ISerializableScan writer;

        var codec = frame.CreateCodec(encoded);

        writer = CreateWriter(codec, buffer, encoding, frame.GetCellGrid());

        return writer;
    }

    public static ISerializableScan CreateWriter(this ParticleFrame frame, BlockKind kind, IArrayPool<byte> buffer)
    {
        int number;
        ConversionFlags encoding;
        Unpack(kind, out number, out encoding);

        return frame.CreateWriter(encoding, number, buffer);
    }

    public static ISerializableScan CreateStreamWriter(this ParticleFrame frame, IArrayPool<byte> buffer)
    {
        return frame.CreateWriter(ConversionFlags.Interleaved, 15, buffer);
    }
}
