/*
 * Saves and restores a tracking session's scene state as three records in fixed order: header,
 * snapshots, then nodes. The reader must follow the same order. The header holds the profile
 * descriptor, version 1, elapsed time, the first layer and, only when valid, the second layer.
 * ReadItems fills the session's existing store and tracker in place, because the arrays handed to
 * it wrap those objects. The byte pool is passed straight through to node serialization.
 */
using System.IO;

internal static class SceneStateSerializer
{
    private const short SceneHeaderRecordId = 121;
    private const short SnapshotsRecordId = 122;
    private const short NodesRecordId = 123;
    private const short SnapshotItemId = 110;
    private const short NodeItemId = 180;

    public static void WriteSceneState(this BinaryWriter writer, TrackingSession session, IArrayPool<byte> blob)
    {
        BinaryRecordExtensions.WriteRecord(writer, SceneHeaderRecordId, w =>
        {
            HeaderCodec.WriteDescriptor(w, session.GetProfile());
            w.Write(1);
            BinaryExtensions3.WriteTimeSpan(w, session.GetElapsed());
            BinaryVector4Extensions.WriteVector4Float(w, session.GetFirstLayer());
            // Second layer is written only when valid; the reader detects it by whether bytes
            // remain in the header record.
            if (session.GetSecondLayer().IsValid)
                BinaryVector4Extensions.WriteVector4Float(w, session.GetSecondLayer());
        });
        BinaryRecordExtensions.WriteRecord(writer, SnapshotsRecordId, w =>
            BinaryRecordExtensions.WriteItems<StateSnapshot>(w, SnapshotItemId, new[] { session.GetSecondaryStore() }, SaveDataSerializer.WriteData));
        BinaryRecordExtensions.WriteRecord(writer, NodesRecordId, w =>
            BinaryRecordExtensions.WriteItems<TileView>(w, NodeItemId, new[] { session.GetMetricsTracker() },
                (nodeWriter, node) => BinaryStreamExtensions.Write(nodeWriter, node, blob)));
    }
    public static void ReadSceneState(this BinaryReader reader, TrackingSession session, IArrayPool<byte> blob)
    {
        BinaryRecordExtensions.ReadRecord(reader, SceneHeaderRecordId, (r, slice) =>
        {
            BodyModelDescriptor descriptor = HeaderCodec.ReadDescriptor(r, true);
            int version = r.ReadInt32();
            // Compares by reference, so the descriptor must be the same instance as the session
            // profile; otherwise, or if the version is not 1, it throws InvalidDataException.
            if (!ReferenceEquals(descriptor, session.GetProfile()) || version != 1)
            {
                throw new InvalidDataException();
            }
            session.SetElapsed(BinaryExtensions3.ReadTimeSpan(r));
            session.SetFirstLayer(BinaryVector4Extensions.ReadVector4Float(r));
            session.SetSecondLayer(
                r.BaseStream.Position < slice.GetEnd() ? BinaryVector4Extensions.ReadVector4Float(r) : default(PlaneEquation));
        });
        // One-element array around the session's own store, so items are read into it rather than
        // into new objects.
        StateSnapshot[] snapshots = { session.GetSecondaryStore() };
        BinaryRecordExtensions.ReadRecord(reader, SnapshotsRecordId, r =>
            BinaryRecordExtensions.ReadItems<StateSnapshot>(r, SnapshotItemId, snapshots, SaveDataSerializer.ReadInto));
        TileView[] nodes = { session.GetMetricsTracker() };
        BinaryRecordExtensions.ReadRecord(reader, NodesRecordId, r =>
            BinaryRecordExtensions.ReadItems<TileView>(r, NodeItemId, nodes,
                (nodeReader, node) => BinaryStreamExtensions.Read(nodeReader, node, blob)));
    }
}
