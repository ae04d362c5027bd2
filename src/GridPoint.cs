/*
 * A mutable pair of integer coordinates with value equality, culture-aware formatting through a
 * resolved two-slot pattern, and conversion to and from Point2D. Negate and DivideRounded change
 * the point in place. Calling them on a copy, such as a value read from a property, leaves the
 * original unchanged.
 */
#define CONTRACTS_FULL

using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.Contracts;
using System.Globalization;

public struct GridPoint : IEquatable<GridPoint>, IFormattable {
    public int X;
    public int Y;
    public GridPoint(int x, int y) {
        X = x;
        Y = y;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ValueEquals(ref GridPoint other) {
        if (X != other.X) {
            return false;
        }
        return Y == other.Y;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(GridPoint other) {
        return ValueEquals(ref other);
    }
    public override bool Equals(object obj) {
        // A null or a boxed value of another type returns false before the unboxing cast.
        if (!(obj is GridPoint)) {
            return false;
        }
        GridPoint other = (GridPoint)obj;
        return ValueEquals(ref other);
    }
    public override int GetHashCode() {
        // Equal points have equal coordinates and therefore equal hashes, which keeps hashing
        // consistent with ValueEquals.
        return X ^ Y;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(GridPoint left, GridPoint right) {
        return left.ValueEquals(ref right);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(GridPoint left, GridPoint right) {
        return !left.ValueEquals(ref right);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override string ToString() {
        return FormatWith(CultureInfo.CurrentCulture);
    }
    [Pure]
    public string FormatWith(IFormatProvider provider) {
        string pattern = StringTable.Resolve(1922771367);
        return string.Format(provider, pattern, X, Y);
    }
    public string ToString(string format, IFormatProvider provider) {
        string pattern = StringTable.Resolve(1922771367);
        // Each coordinate is formatted with format first, so the pattern receives strings, whereas
        // FormatWith passes the raw ints.
        return string.Format(provider, pattern, X.ToString(format, provider), Y.ToString(format, provider));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Negate() {
        X = -X;
        Y = -Y;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void DivideRounded(int divisor) {
        // Math.Round rounds halves to even by default: X of 5 divided by 2 gives 2.5 and becomes
        // 2, while 7 divided by 2 gives 3.5 and becomes 4.
        X = (int)Math.Round((double)X / divisor);
        Y = (int)Math.Round((double)Y / divisor);
    }
    public static GridPoint FromDoublePoint(Point2D point) {
        // Uses the same half-to-even rounding, so 2.5 becomes 2 and 3.5 becomes 4.
        return new GridPoint((int)Math.Round(point.X), (int)Math.Round(point.Y));
    }
    public static implicit operator Point2D(GridPoint point) {
        return new Point2D(point.X, point.Y);
    }
}
