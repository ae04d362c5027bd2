/*
 * Writes a PlaneEquation's four components to a BinaryWriter and reads them back in X, Y, Z, W
 * order, either as four doubles taking 32 bytes or as four floats taking 16 bytes. Each by-value
 * overload passes its copy to the ref overload, and each returning reader fills a local through
 * the out overload. The stream does not record which width was used, so the reader must use the
 * same width as the writer.
 */
using System.IO;
using System.Runtime.CompilerServices;

internal static class BinaryVector4Extensions
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Double(this BinaryWriter writer, ref PlaneEquation value)
	{
		writer.Write(value.X);
		writer.Write(value.Y);
		writer.Write(value.Z);
		writer.Write(value.W);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Double(this BinaryWriter writer, PlaneEquation value)
	{
		writer.WriteVector4Double(ref value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ReadVector4Double(this BinaryReader reader, out PlaneEquation value)
	{
		// Fields must be read in the same X, Y, Z, W order the writer uses, or components
		// silently swap. A stream with fewer than 32 bytes left throws EndOfStreamException.
		value.X = reader.ReadDouble();
		value.Y = reader.ReadDouble();
		value.Z = reader.ReadDouble();
		value.W = reader.ReadDouble();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static PlaneEquation ReadVector4Double(this BinaryReader reader)
	{
		PlaneEquation result;
		// The out overload assigns all four fields, so result is fully set before it is returned.
		reader.ReadVector4Double(out result);
		return result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Float(this BinaryWriter writer, ref PlaneEquation value)
	{
		// Casting each double to float loses low-order digits and turns values beyond float range
		// into infinity.
		writer.Write((float)value.X);
		writer.Write((float)value.Y);
		writer.Write((float)value.Z);
		writer.Write((float)value.W);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Float(this BinaryWriter writer, PlaneEquation value)
	{
		writer.WriteVector4Float(ref value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ReadVector4Float(this BinaryReader reader, out PlaneEquation value)
	{
		// Each float widens back to double, and the four reads need 16 bytes left in the stream.
		value.X = reader.ReadSingle();
		value.Y = reader.ReadSingle();
		value.Z = reader.ReadSingle();
		value.W = reader.ReadSingle();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static PlaneEquation ReadVector4Float(this BinaryReader reader)
	{
		PlaneEquation result;
		reader.ReadVector4Float(out result);
		return result;
	}
}
