/*
 * Writes a report state to a binary stream and reads it back: a header descriptor, two nullable
 * strings, then tagged records 170, 200, 210 and 151. The reader follows the writer's order.
 * Record 170 is read unconditionally, while 200, 210 and 151 go through TryReadRecord, so a stream
 * that lacks them still loads. The background frame is built from the format taken from record
 * 170, which is why that record comes first.
 */
using System.IO;

internal static class SerializationExtensions
{
    public static void WriteElementTree(this BinaryWriter writer, ReportState state, IArrayPool<byte> buffer)
    {
        HeaderCodec.WriteDescriptor(writer, state.GetProvider());
        BinaryExtensions3.WriteNullableString(writer, state.GetTitle());
        BinaryExtensions3.WriteNullableString(writer, state.GetLabel());
        BinaryRecordExtensions.WriteRecord(writer, 170,
            b =>
            {
                BinaryExtensions3.WriteObject<PixelRayCache>(b, state.GetFormat(), TrackIoExtensions.WriteTrackData);
            });
        BinaryRecordExtensions.WriteRecord(writer, 200,
            b =>
            {
                // Only the filter value is stored. The two zero components just fill the
                // PointSpread, and the reader keeps only its Point.
                BinaryExtensions.WriteVector(b, new PointSpread(state.GetFilter(), 0d, 0d));
            });
        // Record 210 is written only when a background exists, matching the optional read below.
        if (state.Background != null)
        {
            BinaryRecordExtensions.WriteRecord(writer, 210,
                b =>
                {
                    ParticleFrameSerializer.Write(b, state.Background, buffer);
                });
        }
        BinaryRecordExtensions.WriteRecord(writer, 151,
            b =>
            {
                BinaryExtensions3.WriteInt32Value<SensorModel>(b, state.GetModel());
            });
    }

    public static ReportState ReadElementTree(this BinaryReader reader, IArrayPool<byte> buffer)
    {
        BodyModelDescriptor descriptor = HeaderCodec.ReadDescriptor(reader, true);
        ReportState state = new ReportState(descriptor);
        state.SetTitle(BinaryExtensions3.ReadNullableString(reader));
        state.SetLabel(BinaryExtensions3.ReadNullableString(reader));
        BinaryRecordExtensions.ReadRecord(
            reader,
            170,
            b =>
            {
                state.SetFormat(BinaryExtensions3.ReadObject<PixelRayCache>(b, TrackIoExtensions.ReadTrackData));
            });
        // The filter is set only when TryReadRecord returns non-null. Without record 200, the
        // state keeps whatever filter it was constructed with.
        PointSpread spread = default(PointSpread);
        if (BinaryRecordExtensions.TryReadRecord(
            reader,
            200,
            b =>
            {
                BinaryExtensions.ReadVector(b, out spread);
            }) != null)
        {
            state.SetFilter(spread.Point);
        }

        BinaryRecordExtensions.TryReadRecord(
            reader,
            210,
            b =>
            {
                // The frame is built with the format already set from record 170, so reading it
                // relies on that earlier step.
                ParticleFrame frame = new ParticleFrame(state.GetFormat());
                ParticleFrameSerializer.ReadInto(b, frame, buffer);
                state.Background = frame;
            });

        // A null result means record 151 was absent, which triggers the inference below.
        if (BinaryRecordExtensions.TryReadRecord(reader, 151, b =>
            {
                state.SetModel(BinaryExtensions3.ReadEnumInt32<SensorModel>(b,
                                      false));
            }) == null)
        {
            var size = state.GetFormat()?.Primary;
            // A missing sensor-model record means the model is inferred: a null format or a
            // 512×424 primary frame gives Kinect2, and any other size, such as 1920×1080, gives
            // AzureKinect.
            state.SetModel(size == null || size?.GetWidth() == 512 && size?.Height == 424 ? SensorModel.Kinect2 : SensorModel.AzureKinect);
        }

        return state;
    }
}
