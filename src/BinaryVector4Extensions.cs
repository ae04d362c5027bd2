using System.IO;
using System.Runtime.CompilerServices;

internal static class BinaryVector4Extensions
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Double(this BinaryWriter writer, ref DepthCamera value)
	{
		writer.Write(value.hed);
		writer.Write(value.hee);
		writer.Write(value.hef);
		writer.Write(value.heg);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Double(this BinaryWriter writer, DepthCamera value)
	{
		writer.WriteVector4Double(ref value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ReadVector4Double(this BinaryReader reader, out DepthCamera value)
	{
		// Fields must be read in the same hed, hee, hef, heg order the writer uses, or components
		// silently swap. A stream with fewer than 32 bytes left throws EndOfStreamException.
		value.hed = reader.ReadDouble();
		value.hee = reader.ReadDouble();
		value.hef = reader.ReadDouble();
		value.heg = reader.ReadDouble();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static DepthCamera ReadVector4Double(this BinaryReader reader)
	{
		DepthCamera result;
		reader.ReadVector4Double(out result);
		return result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Float(this BinaryWriter writer, ref DepthCamera value)
	{
		// Narrowing to float loses precision, so a value read back may differ from the original
		// double. This form takes 16 bytes instead of 32.
		writer.Write((float)value.hed);
		writer.Write((float)value.hee);
		writer.Write((float)value.hef);
		writer.Write((float)value.heg);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteVector4Float(this BinaryWriter writer, DepthCamera value)
	{
		writer.WriteVector4Float(ref value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ReadVector4Float(this BinaryReader reader, out DepthCamera value)
	{
		// Pair only with WriteVector4Float, since reading these values as doubles would misalign
		// the stream.
		value.hed = reader.ReadSingle();
		value.hee = reader.ReadSingle();
		value.hef = reader.ReadSingle();
		value.heg = reader.ReadSingle();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static DepthCamera ReadVector4Float(this BinaryReader reader)
	{
		DepthCamera result;
		reader.ReadVector4Float(out result);
		return result;
	}
}
