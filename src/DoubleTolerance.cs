/*
 * Compares doubles as equal when AngleConverter.Approx accepts them within the stored tolerance.
 * Hash codes come from the value snapped to a multiple of that tolerance.
 */
using System;
using System.Collections.Generic;

sealed class DoubleTolerance // Equality comparer worth of 0.000001 (si-micro)
  : IEqualityComparer<double>
{
    private readonly double delta;

    #region Construction

    public DoubleTolerance(double delta = 1.0e-6)
    {
        this.delta = delta;
    }

    #endregion

    #region Methods

    public double GetTolerance()
    {
        var @this = this;

        return @this.delta;
    }

    public bool Equals(double x, double y)
    {
        var left = x;

        var right = y;

        var @this = this;

        var result = AngleConverter.Approx(left, right, @this.delta);

        return result;
    }

    public int GetHashCode(double value)
    {
        // With a tolerance of 0.5, the value 1.2 becomes 2.4, then 2, then 1.0, and 1.0 is hashed.
        // A tolerance of zero, or one below zero, skips the snapping and hashes the raw value.
        if (delta > double.Epsilon)
        {
            value /= delta;

            value = Math.Round(value);

            value *= delta;
        }

        var result = value.GetHashCode();

        return result;
    }

    #endregion
}
