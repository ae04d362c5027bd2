using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Vectors are stored as X, Y, Z narrowed to float, 12 bytes per vector.
/// </summary>
internal static class BinaryVectorExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteSingleVector(this BinaryWriter writer, ref Vector32 vector)
    {
        writer.Write((float)vector.X);
        writer.Write((float)vector.Y);
        writer.Write((float)vector.Z);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReadSingleVectorInto(this BinaryReader reader, out Vector32 vector)
    {
        vector.X = reader.ReadSingle();
        vector.Y = reader.ReadSingle();
        vector.Z = reader.ReadSingle();
    }
}
