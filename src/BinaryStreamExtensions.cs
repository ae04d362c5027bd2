/*
 * Serializes a TileView as two consecutive records: record 181 carries the origin, grid dimension,
 * min and max tile codes, a zero Int32 and the codec's block kind, and record 182 carries the tile
 * body. Read mirrors that order, falls back to BlockKind.Legacy when record 181 ends early,
 * validates the header, sizes the tile array, then decodes the body.
 */
using System.IO;

internal static class BinaryStreamExtensions
{
    public static void Write(this BinaryWriter a, TileView x, IArrayPool<byte> buffer) {
        // The codec is built first because its block kind goes into record 181 and it then writes
        // record 182's body.
        var codec = WriterFactory.CreateStreamWriter(x, buffer);
        BinaryRecordExtensions.WriteRecord(a, 181, b => {
            b.Write(x.originX);
            b.Write(x.originY);
            BinaryExtensions4.WriteDimension(b, x.cellGrid);
            SqBinaryExtensions.WriteShortCode(b, x.minTile);
            SqBinaryExtensions.WriteShortCode(b, x.maxTile);
            // Read consumes this Int32 and discards it.
            b.Write(0);

            BinaryExtensions3.WriteInt32Value<BlockKind>(b, codec.GetBlockKind());
        });

        BinaryRecordExtensions.WriteRecord(a, 182, b => { codec.WriteBody(x.tiles, b); });
    }

    public static void Read(this BinaryReader a, TileView x, IArrayPool<byte> buffer) {
        BlockKind kind = BlockKind.Legacy;
        BinaryRecordExtensions.ReadRecord(a, 181, (b, bc) => {
            x.originX = b.ReadInt32();
            x.originY = b.ReadInt32();
            BinaryExtensions4.ReadDimension(b, out x.cellGrid);
            SqBinaryExtensions.ReadShortCode(b, out x.minTile);
            SqBinaryExtensions.ReadShortCode(b, out x.maxTile);
            b.ReadInt32();
            // A record that ends before this field leaves kind at Legacy.
            if (b.BaseStream.Position < bc.GetEnd()) {
                kind = BinaryExtensions3.ReadEnumInt32<BlockKind>(b, false);
            }
        });

        // Rejects negative origins or dimensions, a tile code whose Thousandths is 65535, and a
        // minimum above the maximum.
        if (x.originX < 0 || x.originY < 0 ||
            x.cellGrid.GetWidth() < 0 || x.cellGrid.Height < 0 ||
            x.minTile.Thousandths == 65535 ||
            x.maxTile.Thousandths == 65535 ||
            x.minTile.Thousandths > x.maxTile.Thousandths)
            throw new InvalidDataException(StringTable.Resolve(1922795940));

        // The existing array is reused only when its length already equals the grid area.
        if (x.tiles.Length != x.cellGrid.Area())
            x.tiles = new FixedValue[x.cellGrid.Area()];

        // The codec is picked by the kind that was read, so the body is decoded in the format it
        // was written with.
        var codec = WriterFactory.CreateWriter(x, kind, buffer);
        BinaryRecordExtensions.ReadRecord(a, 182, (b, bc) => { codec.ReadBody(b, bc.Length, x.tiles); });
    }
}
