using System;
using System.IO;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;

/// <summary>
/// Stores a record as blocks in a fixed order: 141 header, 143 scan parts, 144 subject, the event
/// log, 147 source indices, 145 exercises, 146 annotations. ReadRecord consumes them in the same
/// order.
/// </summary>
internal static class RecordSerializer
{
    /// <summary>
    /// Only the method's own copy of the parameter is replaced, so a caller that passes null gets a
    /// new pool on every call and never sees it.
    /// </summary>
    private static void EnsureTempBuffer(ref IArrayPool<byte> array)
    {
        if (array == null)
        {
            array = new ArrayPool<byte>(4, 4 * 1024 * 128);
        }
    }



    #region Writing
    public static void WriteRecord(this BinaryWriter writer, Record record, IArrayPool<byte> TempBuffer)
    {
        EnsureTempBuffer(ref TempBuffer);

        // The counts written here size the arrays and item loops on load, so they must match the
        // items written in the later blocks.
        BinaryRecordExtensions.WriteRecord(writer, 141, w =>
        {
            BinaryExtensions3.WriteDateTime(w, record.GetCapturedAtUtc());
            w.Write(record.GetScanPartCount());
            // The reader rejects any actor count other than 1.
            w.Write(1); // Currently experiments always have one actor
            w.Write(record.GetExerciseCount());
            w.Write(record.GetAnnotationCount());

            // Offset, label and language come after the counts. The reader reads each one only
            // while the block has bytes left, so shorter headers still load. New fields must be
            // appended at the end.
            var offset = record.GetCapturedAt().Offset;
            BinaryExtensions3.WriteTimeSpan(w, offset);
            BinaryExtensions3.WriteNullableString(w, record.GetLabel());
            BinaryExtensions3.WriteNullable<Language>(w, record.GetLanguage(), (languageWriter, language) =>
            {
                BinaryExtensions3.WriteInt32Value(languageWriter, language);
            });
        });
        BinaryRecordExtensions.WriteRecord(writer, 143, w =>
        {
            BinaryRecordExtensions.WriteItems<ReportState>(w, 150, record.GetScanParts(), (itemWriter, trackingPoint) =>
            {
                SerializationExtensions.WriteElementTree(itemWriter, trackingPoint, TempBuffer);
            });
        });

        BinaryRecordExtensions.WriteRecord(writer, 144, w =>
        {
            PersonProfileSerializer.WriteRecord(w, record.GetSubject());
        });

        OrgUnitSerialization.WriteOrgUnit(writer, record.GetEventLog());

        // We need to store the index of the source scan part for each exercise
        BinaryRecordExtensions.WriteRecord(writer, 147, w =>
        {
            // Exercises are stored apart from their scan parts, so each exercise keeps the
            // position of its source in the scan-part list. The reader rejects positions outside
            // that list.
            var trajectoryIndices = record.Exercises.Select(ex => AsyncEnumerableExtensions.IndexOfFrom<ReportState>(record.GetScanParts(), ex.GetSource(), 0, null));

            AsyncEnumerableExtensions.ForEachPrevious<int>(trajectoryIndices, w.Write);
        });

        BinaryRecordExtensions.WriteRecord(writer, 145, w =>
        {
            BinaryRecordExtensions.WriteItems<ExerciseRecord>(w, 130, record.Exercises, (itemWriter, exercise) =>
            {
                XdfHelper.WriteExercises(itemWriter, exercise, TempBuffer);
            });
        });

        BinaryRecordExtensions.WriteRecord(writer, 146, w =>
        {
            BinaryRecordExtensions.WriteItems<SizedBuffer>(w, 190, record.GetAnnotations(), (itemWriter, annotation) =>
            {
                BinaryStateExtensions.WriteStateBlocks(itemWriter, annotation);
            });
        });
    }
    #endregion

    #region Reading
    public static Record ReadRecord(this BinaryReader reader, IArrayPool<byte> TempBuffer)
    {
        EnsureTempBuffer(ref TempBuffer);

        return ReadRecord(reader, TempBuffer, false);
    }
    public static Record ReadRecordOptional(this BinaryReader reader, IArrayPool<byte> TempBuffer)
    {
        EnsureTempBuffer(ref TempBuffer);

        return ReadRecord(reader, TempBuffer, true);
    }

    private static Record ReadRecord(BinaryReader reader, IArrayPool<byte> TempBuffer, bool isSkeleton)
    {
        // If the header has no offset, the current local offset is used.
        DateTimeOffset localNow = DateTimeOffset.Now;
        var localOffset = localNow.Offset;

        DateTime startTime = default(DateTime);
        int numTrackingPoints = 0;
        int numActors = 0;
        int numExercises = 0;
        int numAnnotations = 0;
        TimeSpan offset = localOffset;
        string memo = null;
        Language? recordedLanguage = default(Language?);
        BinaryRecordExtensions.ReadRecord(reader, 141, (r, block) =>
        { // Read 141
            startTime = BinaryExtensions3.ReadDateTime(r);
            numTrackingPoints = r.ReadInt32();
            numActors = r.ReadInt32();
            numExercises = r.ReadInt32();
            numAnnotations = r.ReadInt32();

            if (r.BaseStream.Position < block.GetEnd())
                offset = BinaryExtensions3.ReadTimeSpan(r);
            if (r.BaseStream.Position < block.GetEnd())
                memo = BinaryExtensions3.ReadNullableString(r);

            if (r.BaseStream.Position < block.GetEnd())
                recordedLanguage = BinaryExtensions3.ReadNullable<Language>(r, languageReader => BinaryExtensions3.ReadEnumInt32<Language>(languageReader, false));
        });

        if (numActors != 1) throw new InvalidDataException("Only one actor per test");
        if (numTrackingPoints < 0) throw new InvalidDataException("Invalid tracking point count");
        if (numExercises < 0) throw new InvalidDataException("Invalid exercise count");
        if (numAnnotations < 0) throw new InvalidDataException("Invalid annotation count");

        // The stored time is UTC, and the offset turns it back into wall-clock time. For example,
        // 10:00 with +02:00 becomes 12:00+02:00. The Unspecified kind is needed because
        // DateTimeOffset rejects a UTC DateTime with a non-zero offset.
        DateTimeOffset start = new DateTimeOffset(new DateTime(startTime.Ticks, DateTimeKind.Unspecified) + offset, offset);

        ReportState[] TrackingPoints = new ReportState[numTrackingPoints];
        BinaryRecordExtensions.ReadRecord(reader, 143, r =>
        { // Read 143
            BinaryRecordExtensions.ReadListItems<ReportState>(r, 150, TrackingPoints, itemReader => SerializationExtensions.ReadElementTree(itemReader, TempBuffer));
        });

        PersonProfile personIdentity = new PersonProfile();
        BinaryRecordExtensions.ReadRecord(reader, 144, r =>
        {
            PersonProfileSerializer.ReadRecordInto(r, personIdentity);
        });
        // A subject stored without an identity loads as Unknown.
        if (personIdentity.GetIdentity() == null)
        {
            personIdentity.SetIdentity(PersonIdentity.Unknown);
        }
        Record record = new Record(personIdentity, TrackingPoints);

        record.SetLabel(memo);
        record.SetCapturedAt(start);

        record.SetLanguage(recordedLanguage);

        OrgUnitSerialization.ReadOrgUnit(reader, record.GetEventLog());

        int[] trajectoryIndices = new int[numExercises];
        // Block 147 is optional. Without it every index stays 0, so every exercise maps to the
        // first scan part, and with no scan parts the exercise read throws.
        if (BinaryRecordExtensions.PeekHeader(reader).Index == 147)
        {
            if (isSkeleton == false)
            {
                BinaryRecordExtensions.ReadRecord(reader, 147, r =>
                { // Read 147
                    for (int i = 0; i < trajectoryIndices.Length; i++)
                    {
                        trajectoryIndices[i] = r.ReadInt32();
                    }
                });
            }
            else
            {
                BinaryRecordExtensions.SkipRecord(reader, 147);
            }
        }


        // An outline load skips the exercises. If there are annotations, block 145 is skipped to
        // reach block 146. Otherwise the method returns with the stream still in front of blocks
        // 145 and 146.
        if (isSkeleton == false)
        {
            BinaryRecordExtensions.ReadRecord(reader, 145, r =>
            { // Read 145

                BinaryRecordExtensions.ReadItems(r, 130, numExercises, (exerciseReader, dest) =>
                {
                    // Both indices come from the file, so they are checked before use.
                    if (dest < 0 || dest >= trajectoryIndices.Length)
                        throw new InvalidDataException("Exercise index out of range");
                    int trajectoryIndex = trajectoryIndices[dest];
                    if (trajectoryIndex < 0 || trajectoryIndex >= TrackingPoints.Length)
                        throw new InvalidDataException("Scan part index out of range");

                    var exercise = new ExerciseRecord(TrackingPoints[trajectoryIndex], 512);

                    XdfHelper.ReadExercises(exerciseReader, exercise, TempBuffer);
                    record.AddExercise(exercise);
                });

            });
        }
        else if (numAnnotations > 0)
        {
            BinaryRecordExtensions.SkipRecord(reader, 145);
        }
        else
        {
            return record;
        }

        BinaryRecordExtensions.ReadRecord(reader, 146, r =>
        { // Read 146
            BinaryRecordExtensions.ReadItems(r, 190, numAnnotations, (annotationReader, index) =>
            {
                record.AddAnnotation(BinaryStateExtensions.ReadState(annotationReader));
            });
        });

        return record;
    }

    #endregion
}
