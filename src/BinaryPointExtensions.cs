using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Points are stored as roll, pitch, yaw: 24 bytes as doubles or 12 as singles. A reader must use
/// the same width as the writer.
/// </summary>
static class BinaryPointExtensions
{
    public static void WritePoint
        (this BinaryWriter @this,
         ref Orientation orientation)
    {
        @this.Write(orientation.GetRoll());
        @this.Write(orientation.GetPitch());
        @this.Write(orientation.GetYaw());
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WritePoint
        (this BinaryWriter @this,
         Orientation orientation)
            => WritePoint(@this, ref orientation);
    public static void WritePointSingle
        (this BinaryWriter @this,
         ref Orientation orientation)
    {
        // Narrowing to float loses precision, so a single-width round trip need not give back the
        // exact angles.
        @this.Write((float)orientation.GetRoll());
        @this.Write((float)orientation.GetPitch());
        @this.Write((float)orientation.GetYaw());
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WritePointSingle
        (this BinaryWriter @this,
         Orientation orientation)
            => WritePointSingle(@this, ref orientation);
    public static void ReadPoint
        (this BinaryReader @this,
         out Orientation destination)
    {
        // C# evaluates arguments left to right, so the three values are read in the order they
        // appear in the stream.
        destination = new Orientation(@this.ReadDouble(), @this.ReadDouble(), @this.ReadDouble());
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Orientation ReadPoint
        (this BinaryReader @this)
    {
        Orientation result;
        ReadPoint(@this, out result);
        return result;
    }
    public static void ReadPointSingle
        (this BinaryReader @this,
         out Orientation destination)
    {
        // Each single is widened back to double, so values keep their float rounding.
        destination = new Orientation(@this.ReadSingle(), @this.ReadSingle(), @this.ReadSingle());
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Orientation ReadPointSingle
        (this BinaryReader @this)
    {
        Orientation result;
        ReadPointSingle(@this, out result);
        return result;
    }
}
