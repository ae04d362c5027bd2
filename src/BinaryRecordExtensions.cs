/*
 * Frames binary data as records, each a 2-byte id and a 4-byte length followed by that many
 * content bytes. Writers emit the header first, let a callback write the content, then seek back
 * to fill in the length, so the output stream must be seekable when the length is not known up
 * front. Readers check the id, pass the content to a callback, then skip whatever the callback
 * left unread, which keeps the stream aligned on the next header. Compressed records put a 4-byte
 * uncompressed length before the compressed bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

using static System.Linq.Enumerable;

// utility functions for binary io
internal static class BinaryRecordExtensions
{
  /// <summary>
  /// Writes the 6-byte header at the current position; when no length is given, a zero placeholder
  /// is written so EndRecord can patch it later.
  /// </summary>
  public static FrameInfo WriteRecordHeader(this BinaryWriter writer, short id, int? length)
  {
    var rh = new FrameInfo(id, writer.BaseStream.Position, 6, length);
    writer.Write(rh.Id);
    writer.Write(rh.Length.HasValue ? rh.Length.Value : 0);
    return rh;
  }

  public static TimeSlice EndRecord(this BinaryWriter writer, FrameInfo rh)
  {
    var r = new TimeSlice(rh, writer.BaseStream.Position);
    if (!rh.Length.HasValue) {
      // Start is the position before the id, so adding 2 skips the id and lands on the length
      // field; afterwards the writer returns to the record end so later writes follow the content.
      writer.BaseStream.Position = rh.Start + 2;
      writer.Write(r.Length);
      writer.BaseStream.Position = r.GetEnd();
    }
    return r;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static TimeSlice WriteRecord(this BinaryWriter writer, short id, Action<BinaryWriter> contentWriter)
  {
    var rh = writer.WriteRecordHeader(id, null);
    contentWriter(writer);
    return writer.EndRecord(rh);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static TimeSlice WriteCompressedRecord(this BinaryWriter writer, short id, IBlockCompressor compression, Action<BinaryWriter> contentWriter)
  {
    var rh = writer.WriteRecordHeader(id, null);
    using (var ms = new MemoryStream()) {
      using (var contentWriter2 = new BinaryWriter(ms, Encoding.UTF8, true)) {
        contentWriter(contentWriter2);
      }
      var buffer = ms.GetBuffer();
      var srcLen = (int)ms.Length;
      var compressedMaxLen = compression.GetMaxCompressedLength(srcLen);
      // The source buffer is reused only when the compressor allows in-place work and its
      // worst-case output fits within the source length; otherwise a separate buffer of the
      // maximum size is allocated.
      var dstBuffer = compression.CanCompressInPlace() && compressedMaxLen <= srcLen ? buffer : new byte[compressedMaxLen];
      var dstLen = compression.Compress(buffer, dstBuffer, 0, srcLen, 0);
      // The uncompressed length goes first so the reader can size its output buffer before
      // decompressing.
      writer.Write(srcLen);
      writer.Write(dstBuffer, 0, dstLen);
    }
    return writer.EndRecord(rh);
  }

  public static void WriteItems<T>(this BinaryWriter writer, short id, IEnumerable<T> array, Action<BinaryWriter, T> itemWriter)
  {
    foreach (var item in array) {
      writer.WriteRecord(id, bw => itemWriter(bw, item));
    }
  }

  public static bool TryReadHeader(this BinaryReader reader, out TimeSlice rh)
  {
    // Fewer than 6 bytes left means no complete header, so nothing is consumed.
    if (reader.BaseStream.Position + 6 > reader.BaseStream.Length) {
      rh = null;
      return false;
    }
    else {
      var id = reader.ReadInt16();
      var length = reader.ReadInt32();
      if (length < 0) {
        // A negative length is treated as no record: the header bytes are given back so the caller
        // can read them differently.
        reader.BaseStream.Position -= 6;
        rh = null;
        return false;
      }
      else {
        rh = new TimeSlice(id, length, 6, reader.BaseStream.Position);
        return true;
      }
    }
  }

  public static TimeSlice ReadHeader(this BinaryReader reader)
  {
    var id = reader.ReadInt16();
    var length = reader.ReadInt32();
    if (length < 0) // indicates corruption
      throw new InvalidDataException(string.Format("invalid length for record ({0}): {1}", id, length));
    var rh = new TimeSlice(id, length, 6, reader.BaseStream.Position);
    return rh;
  }

  public static void SeekToRecordEnd(this BinaryReader reader, TimeSlice rh)
  {
    var curPos = reader.BaseStream.Position;
    // Reading past the recorded end means the content reader consumed bytes of the next record.
    // Otherwise unread content is skipped; for example, with an end of 100 and a position of 90,
    // the stream seeks 10 bytes forward.
    if (curPos > rh.GetEnd()) {
      throw new InvalidDataException("exceeded boundaries when reading data from " + rh.Index);
    }
    if (curPos < rh.GetEnd()) {
      reader.BaseStream.Seek(rh.GetEnd() - curPos, SeekOrigin.Current);
    }
  }

  public static TimeSlice ReadRecord(this BinaryReader reader, short id, Action<BinaryReader, TimeSlice> contentReader)
  {
    var rh = reader.ReadHeader();
    if (rh.Index != id) {
      throw new InvalidDataException(string.Format("invalid record id, expected {0}, got {1}", id, rh.Index));
    }
    contentReader?.Invoke(reader, rh);
    reader.SeekToRecordEnd(rh);
    return rh;
  }

  public static TimeSlice ReadRecord(this BinaryReader reader, short id, Action<BinaryReader> contentReader) =>
    reader.ReadRecord(id, contentReader == null ? (Action<BinaryReader, TimeSlice>)null : (a0, a1) => contentReader(a0));

  public static TimeSlice SkipRecord(this BinaryReader reader, short id) =>
    reader.ReadRecord(id, (Action<BinaryReader>)null);

  public static TimeSlice TryReadRecord(this BinaryReader reader, short id, Action<BinaryReader> contentReader)
  {
    var cpos = reader.BaseStream.Position;
    // A missing header or a different id leaves the stream where it was and returns null; an
    // exception from the content reader is not undone.
    if (reader.TryReadHeader(out var rh) && rh.Index == id) {
      contentReader?.Invoke(reader);
      reader.SeekToRecordEnd(rh);
      return rh;
    }
    else {
      reader.BaseStream.Position = cpos;
      return null;
    }
  }

  public static TimeSlice TryReadRecord(this BinaryReader reader, short id) =>
    reader.TryReadRecord(id, null);

  public static TimeSlice ReadCompressedRecord(this BinaryReader reader, short id, IBlockDecompressor compression, Action<BinaryReader> contentReader)
  {
    var rh = reader.ReadHeader();
    if (rh.Index != id) {
      throw new InvalidDataException(string.Format("invalid record id, expected {0}, got {1}", id, rh.Index));
    }
    // Fewer than 4 content bytes cannot hold the uncompressed-length field.
    if (rh.Length < 4) // indicates corruption
      throw new InvalidDataException(string.Format("invalid length for compressed record ({0}): {1}", id, rh.Length));
    var dstLen = reader.ReadInt32();
    if (dstLen < 0) // indicates corruption
      throw new InvalidDataException(string.Format("invalid uncompressed length for record ({0}): {1}", id, dstLen));
    var src = reader.ReadBytes(rh.Length - 4);
    var uncompressed = compression.CanDecompressInPlace() && dstLen <= src.Length ? src : new byte[dstLen];
    compression.DecompressExact(src, uncompressed);

    // The view is limited to dstLen because an in-place buffer can be longer than the decompressed
    // data.
    using (var ms = new MemoryStream(uncompressed, 0, dstLen, false)) {
      using (var cr = new BinaryReader(ms, Encoding.UTF8, true)) {
        contentReader(cr);
      }
    }
    reader.SeekToRecordEnd(rh);
    return rh;
  }

  public static void ReadListItems<T>(this BinaryReader reader, short id, IList<T> list, Func<BinaryReader, T> itemReader)
  {
    // The list must already have its final size; each slot is overwritten from its own record, all
    // carrying the same id.
    for (var i = 0; i < list.Count; ++i) {
      reader.ReadRecord(id, c => list[i] = itemReader(c));
    }
  }

  public static void ReadItems<T>(this BinaryReader reader, short id, IEnumerable<T> list, Action<BinaryReader, T> itemReader) where T : class
  {
    // The class constraint lets each existing item be filled in place instead of replaced.
    foreach (var item in list) {
      reader.ReadRecord(id, c => itemReader(c, item));
    }
  }

  public static void ReadItems(this BinaryReader reader, short id, int count, Action<BinaryReader, int> itemReader)
  {
    for (var i = 0; i < count; ++i) {
      reader.ReadRecord(id, c => itemReader(c, i));
    }
  }

  public static TimeSlice PeekHeader(this BinaryReader reader)
  {
    // Reads the header and rewinds to where it started, so the next read sees the same header;
    // invalid lengths still throw as in ReadHeader.
    var cpos = reader.BaseStream.Position;
    var rh = reader.ReadHeader();
    reader.BaseStream.Position = cpos;
    return rh;
  }
}
