/*
 * Stores a two-dimensional integer size, with width x and height y, and uses it to bounds-check
 * grid coordinates and map them to row-major indices. Equality compares each component exactly,
 * and the text forms render as "{x, y}".
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

public struct Size3 : IEquatable<Size3>, IFormattable
{
  int x;
  int y;

  public Size3( int x, int y ) {
    this.x = x;
    this.y = y;
  }

  [MethodImpl( AggressiveInlining )] public int GetWidth() => x;

  [MethodImpl( AggressiveInlining )] public void SetWidth( int value ) => x = value;

  public int Height {
    [MethodImpl( AggressiveInlining )] get => y;

    [MethodImpl( AggressiveInlining )] set => y = value;
  }

  [MethodImpl( AggressiveInlining )] public int Area() => x * y;

  /// <summary>
  /// A zero in either dimension counts as empty, e.g. {0, 5} has area 0; negative sizes are not
  /// treated as empty.
  /// </summary>
  [MethodImpl( AggressiveInlining )]
  public bool IsEmpty() => x == 0 || y == 0;

  [MethodImpl( AggressiveInlining ), Pure]
  public bool Contains( int sx, int sy ) =>
    sx >= 0 && sy >= 0 && sx < x && sy < y;

  [MethodImpl( AggressiveInlining ), Pure]
  public bool Contains( GridPoint s ) =>
    s.X >= 0 && s.Y >= 0 && s.X < x && s.Y < y;

  /// <summary>
  /// Row-major: index = width * row + column, so in a {4, 3} size the point (2, 1) maps to 4*1+2 =
  /// 6; no bounds check is made.
  /// </summary>
  [MethodImpl( AggressiveInlining ), Pure]
  public int ToIndex( int sx, int sy ) => x * sy + sx;

  [MethodImpl( AggressiveInlining ), Pure] public int ToIndex( GridPoint s ) => x * s.Y + s.X;

  public bool Equals( Size3 s ) => x == s.x && y == s.y;

  public override bool Equals( object s ) => s is Size3 && Equals( ( Size3 ) s );

  /// <summary>
  /// Multiplication binds tighter than XOR, so this computes x ^ (y * 37).
  /// </summary>
  public override int GetHashCode() => x ^ y * 37;

  public static bool operator ==( Size3 a, Size3 s ) => a.Equals( s );
  public static bool operator !=( Size3 a, Size3 s ) => !a.Equals( s );

  [MethodImpl( AggressiveInlining )]
  public override string ToString() => FormatText( CultureInfo.CurrentCulture );

  /// <summary>
  /// Doubled braces emit literal braces, so a size of 3 by 4 prints as "{3, 4}".
  /// </summary>
  [Pure]
  public string FormatText( IFormatProvider f ) =>
    string.Format( f, "{{{0}, {1}}}", x, y );

  public string ToString( string format, IFormatProvider formatProvider ) =>
    string.Format( formatProvider, "{{{0}, {1}}}", x.ToString( format, formatProvider ),
      y.ToString( format, formatProvider ) );
}
