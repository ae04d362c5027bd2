/*
 * Half-open frame interval [StartFrame, EndFrame) with a frame rate, where any negative bound
 * makes it empty, as with Empty.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;

public struct FrameRange(int rangeInclBegin, int rangeMaxEx, double framePerSecond) : IFormattable
{
    public readonly int StartFrame = rangeInclBegin;
    public readonly int EndFrame = rangeMaxEx;
    public readonly double FrameRate = framePerSecond;

    public static readonly FrameRange Empty = new FrameRange(-1, -1, 0.0);

    public int FrameCount() => IsEmpty() ? 0 : Math.Max(0, this.EndFrame - this.StartFrame);
    public bool IsEmpty() => this.StartFrame < 0 || this.EndFrame < 0;

    /// <summary>
    /// A rate below double.Epsilon falls back to 30 fps. Example: frames 0 to 60 at rate 0 give 2
    /// s.
    /// </summary>
    public double DurationSeconds()
    {
        return IsEmpty()
            ? 0.0
            : (this.EndFrame - this.StartFrame) /
              (this.FrameRate < double.Epsilon ? 30.0 : this.FrameRate);
    }

    [Pure]
    public bool Contains(int index) => !IsEmpty() && this.StartFrame <= index && index < this.EndFrame;

    public override string ToString() => ToStringWith(System.Globalization.CultureInfo.CurrentCulture);

    public string ToStringWith(IFormatProvider? formatProvider) => this.ToString(null, formatProvider);

    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        return string.Format(formatProvider, "[{0}, {1}]", StartFrame.ToString(format, formatProvider),
            EndFrame.ToString(format, formatProvider));
    }

    /// <summary>
    /// Bounds and rates are combined without checking for emptiness, so an Empty operand's −1 start
    /// becomes the minimum and the result is empty.
    /// </summary>
    public static FrameRange Union(ref FrameRange lhs, ref FrameRange rhs)
    {
        var lb = Math.Min(lhs.StartFrame, rhs.StartFrame);
        var ub = Math.Max(lhs.EndFrame, rhs.EndFrame);
        return new FrameRange(lb, ub, (lhs.FrameRate + rhs.FrameRate) / 2.0);
    }
}
