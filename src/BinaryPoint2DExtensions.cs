using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Points are stored as X, Y narrowed to float, 8 bytes per point.
/// </summary>
internal static class BinaryPoint2DExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteSinglePoint(this BinaryWriter writer, ref Point2D point)
    {
        writer.Write((float)point.X);
        writer.Write((float)point.Y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReadSinglePointInto(this BinaryReader reader, out Point2D point)
    {
        point.X = reader.ReadSingle();
        point.Y = reader.ReadSingle();
    }
}
