/*
 * Writes and reads one exercise as tagged records: 131 holds header fields, 132 holds the sets as
 * items tagged 120, and an optional 133 holds failure reasons. The reader must follow the write
 * order, because it needs the set count and the text field from record 131 before it can read
 * record 132. The caller's array pool is handed to every scene-state read and write.
 */
using System;
using System.IO;
using BaseDataTypes = Gallabex.BaseDataTypes;



internal static class XdfHelper
{

  public static void WriteExercises(this BinaryWriter BinaryWriter, ExerciseRecord Exercise, IArrayPool<byte> Buffer)
  {
    BinaryRecordExtensions.WriteRecord(BinaryWriter, 131, Writer =>
    {
      Writer.Write(Exercise.GetSetCount());
      BinaryExtensions3.WriteInt32Value<BaseDataTypes.ExerciseId>(Writer, Exercise.GetExerciseId());
      Writer.Write(Exercise.Weight);
      // The text field is always written empty, so the reader takes the uncompressed path for
      // record 132.
      Writer.Write(string.Empty);
      Writer.Write(Exercise.GetRepeatCount());
      BinaryExtensions3.WriteInt32Value<BaseDataTypes.ExerciseMode>(Writer, Exercise.GetExerciseMode());
    });


    BinaryRecordExtensions.WriteRecord(BinaryWriter, 132, Writer =>
    {
      BinaryRecordExtensions.WriteItems<TrackingSession>(Writer, 120, Exercise.GetSets(), (ItemWriter, Session) => SceneStateSerializer.WriteSceneState(ItemWriter, Session, Buffer));
    });


    // Record 133 is omitted when the list is empty, which is why the reader uses TryReadRecord for
    // it.
    if (Exercise.GetFailureReasons().Count > 0)
    {
      BinaryRecordExtensions.WriteRecord(BinaryWriter, 133, Writer =>
      {
        Writer.Write(Exercise.GetFailureReasons().Count);
        foreach (var FailureReason in Exercise.GetFailureReasons())
        {
          BinaryExtensions3.WriteInt32Value<BaseDataTypes.ExerciseFailureReason>(Writer, FailureReason);
        }
      });
    }
  }


  public static void ReadExercises(
    this BinaryReader BinaryReader
    , ExerciseRecord Exercise
    , IArrayPool<byte> Buffer
  )
  {
    var RecordCount = 0;
    var RecordText = string.Empty;


    BinaryRecordExtensions.ReadRecord(BinaryReader, 131, (Reader, Slice) =>
    {
      RecordCount = Reader.ReadInt32();
      // Negative set counts are rejected as corrupt before any set is read.
      if (RecordCount < 0)
      {
        throw new InvalidDataException("CountError");
      }
      Exercise.SetExerciseId(BinaryExtensions3.ReadEnumInt32<BaseDataTypes.ExerciseId>(Reader, false));
      Exercise.Weight = Reader.ReadDouble();
      RecordText = Reader.ReadString();
      // Repeat count and mode are read only if the record has bytes left. A record that ends after
      // the text field gives a repeat count of 1 and the default mode.
      Exercise.SetRepeatCount((Reader.BaseStream.Position < Slice.GetEnd()) ? Reader.ReadInt32() : 1);
      Exercise.SetExerciseMode((Reader.BaseStream.Position < Slice.GetEnd()) ? BinaryExtensions3.ReadEnumInt32<BaseDataTypes.ExerciseMode>(Reader, false) : default(BaseDataTypes.ExerciseMode));
    });


    // A non-empty text field builds a decompressor, and record 132 is read through it; both
    // branches build sets the same way.
    if (!string.IsNullOrEmpty(RecordText))
    {
      IBlockDecompressor ChecksumProvider = new DecompressorFactory().Create(RecordText, true);
      BinaryRecordExtensions.ReadCompressedRecord(BinaryReader, 132, ChecksumProvider, Reader =>
      {
        BinaryRecordExtensions.ReadItems(Reader, 120, RecordCount, (ItemReader, Index) =>
        {
          // Each set is a new TrackingSession tied to the exercise's source, added to the existing
          // sets.
          var Session = new TrackingSession(Exercise.GetSource());
          SceneStateSerializer.ReadSceneState(ItemReader, Session, Buffer);
          Exercise.AddSet(Session);
        });
      });
    }
    else
    {
      BinaryRecordExtensions.ReadRecord(BinaryReader, 132, Reader =>
      {
        BinaryRecordExtensions.ReadItems(Reader, 120, RecordCount, (ItemReader, Index) =>
        {
          var Session = new TrackingSession(Exercise.GetSource());
          SceneStateSerializer.ReadSceneState(ItemReader, Session, Buffer);
          Exercise.AddSet(Session);
        });
      });
    }


    // Cleared first so that a reused exercise does not keep stale reasons when record 133 is
    // absent.
    Exercise.GetFailureReasons().Clear();

    BinaryRecordExtensions.TryReadRecord(BinaryReader, 133, Reader =>
    {
      var Count = Reader.ReadInt32();
      if (Count < 0)
      {
        throw new InvalidDataException("CountError");
      }

      for (var Index = 0; Index < Count; Index++)
      {
        var FailureReason = BinaryExtensions3.ReadEnumInt32<BaseDataTypes.ExerciseFailureReason>(Reader, BaseDataTypes.ExerciseFailureReason.Unknown);
        // Values read as Unknown are dropped, so the list can be shorter than the stored count.
        if (FailureReason != BaseDataTypes.ExerciseFailureReason.Unknown)
        {
          Exercise.GetFailureReasons().Add(FailureReason);
        }
      }
    });
  }
}
