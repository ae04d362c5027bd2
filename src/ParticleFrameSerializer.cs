using System.IO;

/// <summary>
/// Writes a ParticleFrame as its block kind (Int32) followed by record 211 holding the body. The
/// frame size is not stored: the reader takes it from the frame's source.
/// </summary>
internal static class ParticleFrameSerializer
{
    public static void Write(BinaryWriter writer, ParticleFrame frame, IArrayPool<byte> buffer)
    {
        var codec = WriterFactory.CreateStreamWriter(frame, buffer);
        BinaryExtensions3.WriteInt32Value<BlockKind>(writer, codec.GetBlockKind());
        BinaryRecordExtensions.WriteRecord(writer, 211, b => { codec.WriteBody(frame.values, b); });
    }

    public static void ReadInto(BinaryReader reader, ParticleFrame frame, IArrayPool<byte> buffer)
    {
        BlockKind kind = BinaryExtensions3.ReadEnumInt32<BlockKind>(reader, false);
        var codec = WriterFactory.CreateWriter(frame, kind, buffer);
        BinaryRecordExtensions.ReadRecord(reader, 211, (b, bc) => { codec.ReadBody(b, bc.Length, frame.values); });
    }
}
