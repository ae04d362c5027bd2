/*
 * Writes a SizedBuffer as two records and reads it back. Record 191 holds the offset and the data
 * length, and record 192 holds the raw bytes. Reading must follow the same order, because the
 * header record sizes the buffer before the data record fills it.
 */
using System.IO;

internal static class BinaryStateExtensions
{
    public static void WriteStateBlocks(this BinaryWriter writer, SizedBuffer buffer)
    {
        BinaryRecordExtensions.WriteRecord(writer, 191, record =>
        {
            record.Write(buffer.GetOffset());
            record.Write(buffer.GetData().Length);
        });
        BinaryRecordExtensions.WriteRecord(writer, 192, record =>
        {
            record.Write(buffer.GetData());
        });
    }

    public static void ReadStateBlocks(this BinaryReader reader, SizedBuffer buffer)
    {
        BinaryRecordExtensions.ReadRecord(reader, 191, record =>
        {
            buffer.SetOffset(record.ReadInt32());
            int length = record.ReadInt32();
            // Rejects a negative length. On a seekable stream it also rejects a length larger than
            // the bytes left, and it does both before any array is allocated.
            if (length < 0 || (reader.BaseStream.CanSeek && length > reader.BaseStream.Length - reader.BaseStream.Position))
            {
                throw new InvalidDataException();
            }

            // The existing array is kept when its length already matches. Otherwise it is replaced
            // with a zeroed one, which record 192 then fills.
            if (buffer.GetData().Length != length)
            {
                buffer.SetData(new byte[length]);
            }
        });
        BinaryRecordExtensions.ReadRecord(reader, 192, record =>
        {
            record.Read(buffer.GetData(), 0, buffer.GetData().Length);
        });
    }

    public static SizedBuffer ReadState(this BinaryReader reader)
    {
        SizedBuffer buffer = new SizedBuffer();
        reader.ReadStateBlocks(buffer);
        return buffer;
    }
}
