/*
 * Writes a Size3 as two consecutive Int32 values, width from GetWidth and then Height, and reads
 * them back in the same order. The by-value and return-value overloads forward to the ref and out
 * forms.
 */
using System.IO;
using System.Runtime.CompilerServices;

static class BinaryExtensions4
  {
  [MethodImpl ( MethodImplOptions.AggressiveInlining )]
  public static void WriteDimension ( this BinaryWriter a, ref Size3 s )
    {
    a.Write ( s.GetWidth () );
    a.Write ( s.Height );
    }


  [MethodImpl ( MethodImplOptions.AggressiveInlining )]
  public static void WriteDimension ( this BinaryWriter a, Size3 s )
    {
    a.WriteDimension ( ref s );
    }

  [MethodImpl ( MethodImplOptions.AggressiveInlining )]
  public static void ReadDimension ( this BinaryReader a, out Size3 s )
    {
    // The first integer read becomes the constructor's first argument.
    int iValue = a.ReadInt32 ();
    s = new Size3 ( iValue, a.ReadInt32 () );
    }

  [MethodImpl ( MethodImplOptions.AggressiveInlining )]
  public static Size3 ReadDimensionValue ( this BinaryReader a )
    {
    a.ReadDimension ( out var size );
    return size;
    }
  }
