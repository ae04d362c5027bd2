/*
 * A fixed-point quantity stored as an unsigned count of thousandths, where both 0 and 65535 count
 * as invalid. Conversion, Min/Max and formatting check validity first: invalid values convert to
 * NaN, are skipped by Min/Max and format as a resolved placeholder string. CompareTo and the
 * relational operators compare raw counts regardless of validity. The static constructor sets
 * Invalid to the 65535 form and StructSize to the marshaled size, once.
 */
#define CONTRACTS_FULL

using System;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

public struct FixedValue : IComparable<FixedValue>, IFormattable {
    public static readonly int StructSize;
    public static readonly FixedValue Invalid;
    public ushort Thousandths;
    static FixedValue() {
        StructSize = Marshal.SizeOf<FixedValue>();
        FixedValue invalid;
        invalid = default(FixedValue);
        invalid.Thousandths = 65535;
        Invalid = invalid;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static FixedValue FromDouble(double number) {
        FixedValue value;
        value = default(FixedValue);
        // Multiplies and truncates toward zero: 2.5 gives 2500, while 0.0005 gives 0, which
        // IsValid rejects. Valid counts 1 to 65534 correspond to inputs from 0.001 to 65.534.
        value.Thousandths = (ushort)(number * 1000d);
        return value;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static bool IsValidBits(ushort bits) {
        if (bits == 0) {
            return false;
        }
        // Same rule as IsValid, applied to a raw count without building a value.
        return bits != 65535;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double ToDouble() {
        if (!IsValid) {
            return double.NaN;
        }
        // For example, a count of 2500 gives 2.5.
        return Thousandths / 1000d;
    }
    public bool IsValid {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            if (Thousandths == 0) {
                return false;
            }
            return Thousandths != 65535;
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public int CompareTo(FixedValue other) {
        // Compares raw counts, so Invalid (65535) sorts above every valid value and the zero form
        // sorts below them. The operators below follow the same order.
        return Thousandths.CompareTo(other.Thousandths);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static bool operator >(FixedValue left, FixedValue right) {
        return left.Thousandths > right.Thousandths;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static bool operator >=(FixedValue left, FixedValue right) {
        return left.Thousandths >= right.Thousandths;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static bool operator <(FixedValue left, FixedValue right) {
        return left.Thousandths < right.Thousandths;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static bool operator <=(FixedValue left, FixedValue right) {
        return left.Thousandths <= right.Thousandths;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static FixedValue Min(FixedValue first, FixedValue second) {
        // An invalid operand is ignored, so Min(Invalid, x) is x. If both operands are invalid,
        // the second is returned.
        if (!first.IsValid) {
            return second;
        }
        if (!second.IsValid) {
            return first;
        }
        if (first.Thousandths < second.Thousandths) {
            return first;
        }
        return second;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static FixedValue Max(FixedValue first, FixedValue second) {
        // Mirrors Min: invalid operands are skipped, and ties or two invalid operands return the
        // second.
        if (!first.IsValid) {
            return second;
        }
        if (!second.IsValid) {
            return first;
        }
        if (first.Thousandths > second.Thousandths) {
            return first;
        }
        return second;
    }
    [Pure]
    public string ToString(string format, IFormatProvider provider) {
        if (!IsValid) {
            return StringTable.Resolve(1922796402);
        }
        // Formats the raw count rather than the decimal value, so 2500 prints as 2500, not 2.5.
        return Thousandths.ToString(format, provider);
    }
    [Pure]
    public string FormatValue(string format) {
        if (!IsValid) {
            return StringTable.Resolve(1922796402);
        }
        // Like ToString, this prints the count of thousandths, not the decimal value.
        return Thousandths.ToString(format);
    }
    [Pure]
    public string FormatValue(IFormatProvider provider) {
        if (!IsValid) {
            return StringTable.Resolve(1922796402);
        }
        return Thousandths.ToString(provider);
    }
    [Pure]
    public override string ToString() {
        if (!IsValid) {
            return StringTable.Resolve(1922796402);
        }
        return Thousandths.ToString();
    }
}
