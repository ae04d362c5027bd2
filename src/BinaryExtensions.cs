/// <summary>
/// Writes PointSpread values to a binary stream and reads them back, at double or single precision.
/// Each write sends the Point through BinaryVector4Extensions, then VarianceX, then VarianceY, and
/// each read takes the same order. A stream must therefore be read with the same precision variant
/// that wrote it. The by-value overloads forward to the ref versions, and the returning overloads
/// forward to the out versions.
/// </summary>
internal static class BinaryExtensions
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void WriteVector(this System.IO.BinaryWriter writer, ref PointSpread spread) { BinaryVector4Extensions.WriteVector4Double(writer, spread.Point); writer.Write(spread.VarianceX); writer.Write(spread.VarianceY); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void WriteVector(this System.IO.BinaryWriter writer, PointSpread spread) { WriteVector(writer, ref spread); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void ReadVector(this System.IO.BinaryReader reader, out PointSpread spread) { BinaryVector4Extensions.ReadVector4Double(reader, out spread.Point); spread.VarianceX = reader.ReadDouble(); spread.VarianceY = reader.ReadDouble(); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static PointSpread ReadVector(this System.IO.BinaryReader reader) { PointSpread spread; ReadVector(reader, out spread); return spread; }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void WriteVectorSingle(this System.IO.BinaryWriter writer, ref PointSpread spread) { BinaryVector4Extensions.WriteVector4Float(writer, spread.Point); writer.Write((float)spread.VarianceX); writer.Write((float)spread.VarianceY); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void WriteVectorSingle(this System.IO.BinaryWriter writer, PointSpread spread) { WriteVectorSingle(writer, ref spread); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void ReadVectorSingle(this System.IO.BinaryReader reader, out PointSpread spread) { BinaryVector4Extensions.ReadVector4Float(reader, out spread.Point); spread.VarianceX = reader.ReadSingle(); spread.VarianceY = reader.ReadSingle(); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static PointSpread ReadVectorSingle(this System.IO.BinaryReader reader) { PointSpread spread; ReadVectorSingle(reader, out spread); return spread; }
}
