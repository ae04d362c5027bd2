/*
 * Pairs a Vector32 with its TrackingState and formats both as text. The static Untracked value
 * holds a zero vector marked NotTracked.
 */
using System;

public struct TrackedValue : IFormattable
{
    public TrackingState Tracking;

    public Vector32 Value;

    public TrackedValue(
        TrackingState tracking,
        Vector32 value)
    {
        this.Tracking = tracking;
        this.Value = value;
    }

    public static readonly TrackedValue Untracked = new TrackedValue(TrackingState.NotTracked, Vector32.Zero);

    /// <summary>
    /// Only Tracked and Warning count as tracked, so Inferred and NotTracked return false.
    /// </summary>
    public bool IsTracked()
    {
        switch (this.Tracking)
        {
            case TrackingState.Tracked:
            case TrackingState.Warning:
                return true;
        }

        return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public override string ToString()
    {
        return this.FormatWith(System.Globalization.CultureInfo.CurrentCulture);
    }

    [System.Diagnostics.Contracts.Pure]
    public string FormatWith(
        System.IFormatProvider formatProvider)
    {
        return this.ToString(string.Empty, formatProvider);
    }

    public string ToString(string format, System.IFormatProvider formatProvider)
    {
        // An empty or whitespace format falls back to a default numeric format taken from the
        // string table.
        if (string.IsNullOrWhiteSpace(format))
        {
            format = StringTable.Resolve(1922762019);
        }

        // All three components use the same format and provider, and the tracking state is passed
        // as the fourth format argument.
        return string.Format(formatProvider, StringTable.Resolve(1922762010), this.Value.X.ToString(format, formatProvider), this.Value.Y.ToString(format, formatProvider), this.Value.Z.ToString(format, formatProvider), this.Tracking);
    }
}
