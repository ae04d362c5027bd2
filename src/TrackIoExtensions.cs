using System.IO;

/// <summary>
/// Stores a PixelRayCache as its frame size and camera angles; the ray table is computed again
/// from them on first use after reading.
/// </summary>
internal static class TrackIoExtensions
{
    public static void WriteTrackData(BinaryWriter writer, PixelRayCache cache)
    {
        ScanSerialization.WriteScan(writer, cache);
    }

    public static PixelRayCache ReadTrackData(BinaryReader reader)
    {
        ResultPair scan = ScanSerialization.ReadScan(reader);
        return new PixelRayCache(scan.Primary, scan.Secondary, null);
    }
}
