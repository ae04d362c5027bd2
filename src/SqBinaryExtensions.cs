/*
 * Writes FixedValue numbers as their Thousandths field and reads them back as 16-bit unsigned
 * values. Arrays are written with no length, so the reader must supply an array of the written
 * size, which it fills in place and in order.
 */
using System.IO;
using System.Runtime.CompilerServices;

internal static class SqBinaryExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteShortCode(this BinaryWriter w, FixedValue s)
    {
        w.Write(s.Thousandths);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReadShortCode(this BinaryReader r, out FixedValue s)
    {
        // Starts from the default value, so only Thousandths is set from the stream.
        s = default(FixedValue);
        s.Thousandths = r.ReadUInt16();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteShortCodes(this BinaryWriter w, FixedValue[] rs)
    {
        foreach (var r in rs)
        {
            w.WriteShortCode(r);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReadShortCodes(this BinaryReader r, FixedValue[] rs)
    {
        for (int rs_index = 0; rs_index < rs.Length; rs_index++)
        {
            r.ReadShortCode(out rs[rs_index]);
        }
    }
}
