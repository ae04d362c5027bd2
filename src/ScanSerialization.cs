/*
 * Adds BinaryWriter and BinaryReader extension methods that store a ResultPair as a dimension
 * followed by a single-precision point.
 */
using System.IO;

internal static class ScanSerialization
{
    public static void WriteScan(this BinaryWriter writer, ResultPair scan)
    {
        BinaryExtensions4.WriteDimension(writer, scan.Primary);
        BinaryPointExtensions.WritePointSingle(writer, scan.Secondary);
    }
    /// <summary>
    /// Reads in the same order WriteScan writes, dimension first and point second; changing either
    /// order breaks existing streams.
    /// </summary>
    public static ResultPair ReadScan(this BinaryReader reader)
    {
        Size3 dimension = BinaryExtensions4.ReadDimensionValue(reader);
        Orientation orientation = BinaryPointExtensions.ReadPointSingle(reader);
        ResultPair result = new ResultPair(dimension, orientation);
        return result;
    }
}
