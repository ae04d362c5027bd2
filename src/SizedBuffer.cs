/*
 * Pairs a byte array with an offset. CopyTo copies the array contents and the offset into another
 * buffer, and Duplicate and Clone build a new buffer through it.
 */
using System;
using System.Runtime.CompilerServices;

public sealed class SizedBuffer : ICloneable
{
	private int offset;

	/// <summary>
	/// Starts as an empty, non-null array, so CopyTo works on a fresh instance.
	/// </summary>
	private byte[] data = new byte[0];

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetOffset()
	{
		return offset;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void SetOffset(int value)
	{
		offset = value;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public byte[] GetData()
	{
		return data;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void SetData(byte[] value)
	{
		// Stores the given reference as-is; the offset is not checked against the new length.
		data = value;
	}

	public void CopyTo(SizedBuffer target)
	{
		// The target's array is reused when the lengths match, and replaced otherwise.
		if (target.data.Length != data.Length)
		{
			target.data = new byte[data.Length];
		}

		Array.Copy(data, target.data, data.Length);
		target.offset = offset;
	}

	public SizedBuffer Duplicate()
	{
		SizedBuffer copy = new SizedBuffer();
		CopyTo(copy);

		return copy;
	}

	object ICloneable.Clone()
	{
		return Duplicate();
	}
}
