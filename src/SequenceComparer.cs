using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
///     Provides an equality comparer for <see cref="PixelRayCache" /> instances,
///     comparing them by their entries and their point sequences.
/// </summary>
internal sealed class SequenceComparer : IEqualityComparer<PixelRayCache>
{
    private readonly EntryComparer _vector3Comparer;
    private readonly ToleranceComparer _vector4Comparer;

    /// <summary>
    /// Initializes a new instance of the <see cref="SequenceComparer"/> class.
    /// </summary>
    /// <param name="epsilon">The precision for floating point comparisons.</param>
    public SequenceComparer(double epsilon = 1e-6)
    {
        this._vector3Comparer = new EntryComparer(epsilon);
        this._vector4Comparer = new ToleranceComparer(epsilon);
    }

    /// <summary>
    /// Both comparers were given the same epsilon.
    /// </summary>
    public double GetTolerance() => this._vector3Comparer.GetTolerance();

    /// <summary>
    /// Checks if two <see cref="PixelRayCache"/> instances are equal.
    /// Two null instances are equal; otherwise equality is determined by the entries and the point sequences.
    /// </summary>
    /// <param name="x">The first <see cref="PixelRayCache"/>.</param>
    /// <param name="y">The second <see cref="PixelRayCache"/>.</param>
    /// <returns>True if the two instances are equal, false otherwise.</returns>
    public bool Equals(PixelRayCache x, PixelRayCache y)
    {
        if (x == null)
        {
            return y == null;
        }

        if (y == null)
        {
            return false;
        }

        // Points must match pairwise within tolerance, in the same order and count.
        return this._vector3Comparer.Equals(x, y) &&
               x.GetPoints().SequenceEqual(y.GetPoints(), this._vector4Comparer);
    }

    /// <summary>
    /// Gets the hash code for a <see cref="PixelRayCache"/>.
    /// </summary>
    /// <param name="obj">The <see cref="PixelRayCache"/> to get the hash code of.</param>
    /// <returns>The hash code of the object.</returns>
    public int GetHashCode(PixelRayCache? obj)
    {
        if (obj is null)
        {
            return 0;
        }

        var hash = this._vector3Comparer.GetHashCode(obj);
        // Point hashes are summed, so equal sequences hash alike whatever the order. Unchecked
        // lets the sum wrap instead of throwing.
        hash ^= obj.GetPoints().Aggregate(0, (sum, p) => unchecked(sum + this._vector4Comparer.GetHashCode(p)));
        return hash;
    }
}
