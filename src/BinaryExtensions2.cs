/*
 * Extension methods write a Vector42 to a binary stream as four consecutive components, X, Y, Z
 * and W, and read it back, either at full double precision or narrowed to single precision. Each
 * by-value writer and each returning reader calls the matching ref or out variant, so each
 * precision keeps its component order in one place. A stream must be read back with the same
 * precision it was written with, because the double form uses eight bytes per component and the
 * single form four.
 */
using System.IO;
using System.Runtime.CompilerServices;

internal static class BinaryExtensions2
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4(this BinaryWriter writer, ref Vector42 point)
	{
		writer.Write(point.X);
		writer.Write(point.Y);
		writer.Write(point.Z);
		writer.Write(point.W);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4(this BinaryWriter writer, Vector42 point)
	{
		// The struct is copied into the parameter and then passed by reference, so the output is
		// identical to the ref overload's.
		writer.WriteVector4(ref point);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ReadVector4Into(this BinaryReader reader, out Vector42 point)
	{
		point.X = reader.ReadDouble();
		point.Y = reader.ReadDouble();
		point.Z = reader.ReadDouble();
		point.W = reader.ReadDouble();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector42 ReadVector4(this BinaryReader reader)
	{
		reader.ReadVector4Into(out var point);
		return point;
	}


	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Single(this BinaryWriter writer, ref Vector42 point)
	{
		// Each component is cast to float, so a value such as 0.1 comes back only close to 0.1
		// when read by the single-precision reader.
		writer.Write((float)point.X);
		writer.Write((float)point.Y);
		writer.Write((float)point.Z);
		writer.Write((float)point.W);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Single(this BinaryWriter writer, Vector42 point)
	{
		writer.WriteVector4Single(ref point);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ReadVector4SingleInto(this BinaryReader reader, out Vector42 point)
	{
		// Reads must follow the same X, Y, Z, W order used when writing, or every component lands
		// in the wrong field.
		point.X = reader.ReadSingle();
		point.Y = reader.ReadSingle();
		point.Z = reader.ReadSingle();
		point.W = reader.ReadSingle();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector42 ReadVector4Single(this BinaryReader reader)
	{
		reader.ReadVector4SingleInto(out var point);
		return point;
	}
}
