/*
 * Holds three angles in raw form, with accessors that convert to and from degrees. Equality is
 * exact on all three values, while IsWithin compares each angle against a tolerance. Text output
 * always shows the values in degrees.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;

using System.Runtime.CompilerServices;

/// <summary>
/// Roll, pitch and yaw angles.
/// </summary>
public struct Orientation : IEquatable<Orientation>, IFormattable
{
    /// <summary>
    /// The raw value. The Scaled accessors convert it with ToDegrees and ToRadians, so the raw
    /// values are handled as radians.
    /// </summary>
    private double roll;

    private double pitch;

    private double yaw;

    /// <summary>
    /// Default-Initializes a new instance of the <see cref="Orientation"/> structure.
    /// </summary>
    public Orientation(double roll, double pitch, double yaw)
    {
        this.roll = roll;
        this.pitch = pitch;
        this.yaw = yaw;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double GetRoll()
    {
        return roll;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetRoll(double value)
    {
        roll = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double GetRollScaled()
    {
        // Converts on every read. Nothing in degrees is stored.
        return AngleConverter.ToDegrees(roll);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetRollScaled(double value)
    {
        // Takes degrees and stores the converted radians, so a get after a set may differ from the
        // input by rounding.
        roll = AngleConverter.ToRadians(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double GetPitch()
    {
        return pitch;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetPitch(double value)
    {
        pitch = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double GetPitchScaled()
    {
        return AngleConverter.ToDegrees(pitch);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetPitchScaled(double value)
    {
        pitch = AngleConverter.ToRadians(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double GetYaw()
    {
        return yaw;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetYaw(double value)
    {
        yaw = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double GetYawScaled()
    {
        return AngleConverter.ToDegrees(yaw);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetYawScaled(double value)
    {
        yaw = AngleConverter.ToRadians(value);
    }

    public bool Equals(Orientation other)
    {
        // Exact floating-point comparison. Values that differ only by rounding are unequal here,
        // and IsWithin is the tolerant form.
        if (roll == other.roll && pitch == other.pitch)
        {
            return yaw == other.yaw;
        }

        return false;
    }

    /// <summary>
    /// Checks whether two instances are roughly similar.
    /// </summary>
    /// <param name="other">instance to compare with</param>
    /// <param name="epsilon">epsilon-reference</param>
    /// <returns><see langword="true"/> when instances are similar</returns>
    [Pure]
    public bool IsWithin(ref Orientation other, double epsilon)
    {
        // Each angle is checked on its own with the same epsilon, and every one of the three must
        // pass. The by-value overload copies the argument and calls this one.
        if (AngleConverter.Approx(roll, other.roll, epsilon) && AngleConverter.Approx(pitch, other.pitch, epsilon))
        {
            return AngleConverter.Approx(yaw, other.yaw, epsilon);
        }

        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public bool IsWithin(Orientation other, double epsilon)
    {
        return IsWithin(ref other, epsilon);
    }

    public override bool Equals(object obj)
    {
        if (obj is Orientation)
        {
            return Equals((Orientation)obj);
        }

        return false;
    }

    public override int GetHashCode()
    {
        // XOR of the three component hashes. Values that are equal under Equals give the same
        // hash.
        return roll.GetHashCode() ^ pitch.GetHashCode() ^ yaw.GetHashCode();
    }

    public static bool operator ==(Orientation a, Orientation b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(Orientation a, Orientation b)
    {
        return !a.Equals(b);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override string ToString()
    {
        return ToFormattedString(CultureInfo.CurrentCulture);
    }

    [Pure]
    public string ToFormattedString(IFormatProvider formatProvider)
    {
        // All three angles appear in degrees. The first two get two decimals and the third gets
        // three.
        return string.Format(formatProvider, "Depth {0:F2}° Floor {1:F2}mm at {2:F3}°", GetRollScaled(), GetPitchScaled(), GetYawScaled());
    }

    public string ToString(string format, IFormatProvider formatProvider)
    {
        // Each angle is first converted to degrees and formatted with the caller's format string,
        // and the resulting text is placed into the same template as in ToFormattedString.
        double scaledRoll = GetRollScaled();
        string rollText = scaledRoll.ToString(format, formatProvider);
        double scaledPitch = GetPitchScaled();
        string pitchText = scaledPitch.ToString(format, formatProvider);
        double scaledYaw = GetYawScaled();
        return string.Format(formatProvider, "Depth {0:F2}° Floor {1:F2}mm at {2:F3}°", rollText, pitchText, scaledYaw.ToString(format, formatProvider));
    }
}
