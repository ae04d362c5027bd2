/*
 * Stores a rotation and an offset that map a point by rotating it and then adding the offset, with
 * ApplyInverse undoing this. Create derives a placement from a plane so that the plane's normal
 * turns toward +Y and its origin point moves to the origin. FromSource returns the inverse of that
 * placement. The Apply and ApplyInverse overloads all forward to the static ref forms.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

/// <summary>
/// Rotation and offset placement of a depth camera
/// </summary>
public struct Placement : IEquatable<Placement>
{
    /// <summary>
    /// The rotation, applied before the offset is added.
    /// </summary>
    public Vector42 transform;

    /// <summary>
    /// The offset, added after the rotation.
    /// </summary>
    public Vector32 scalar;

    /// <summary>
    /// Default-Initializes a new instance of the <see cref="Placement"/> structure
    /// </summary>
    public Placement(Vector42 rotation, Vector32 offset)
    {
        this.transform = rotation;
        this.scalar = offset;
    }

    public static readonly Placement Identity = new Placement(Vector42.Identity, Vector32.Zero);

    /// <summary>
    /// Creates the inverse placement of a camera
    /// </summary>
    public static Placement FromSource(PlaneEquation camera)
    {
        // Inverts p' = R p + t. The inverse rotation is R⁻¹, and the new offset is -(R⁻¹ t),
        // obtained by rotating the offset with the inverted rotation and then negating it.
        Placement placement = Create(camera);
        placement.transform.Invert();
        placement.scalar.Rotate(ref placement.transform);
        placement.scalar.Negate();
        return placement;
    }

    public static Placement Create(PlaneEquation camera)
    {
        // The world position of the plane's local origin, negated, so that after rotation it moves
        // that point to the origin.
        Vector32 offset = -camera.ToWorld(Vector32.Zero);
        Vector32 up = Vector32.UnitY;
        // Turns the plane normal onto +Y. The extra rotation about Y below then fixes the heading,
        // measured as the angle between PlaneEquation.ReferenceAxis and the aligned X axis.
        Vector42 alignment = Vector42.RotationBetween(camera.GetNormal(), up, null);
        Vector32 alignedAxis = Vector32.Rotate(Vector32.UnitX, alignment);
        double angle = PlaneEquation.AngleBetween(PlaneEquation.ReferenceAxis, alignedAxis);
        Vector42 rotation = Vector42.Rotation(Vector32.UnitY, angle) * alignment;
        // The offset is rotated by the full rotation, so Apply, which rotates first, still brings
        // the plane origin to zero.
        offset.Rotate(ref rotation);
        return new Placement(rotation, offset);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Apply(ref Placement placement, ref Vector32 point, out Vector32 result)
    {
        // The rotation comes first and the offset second. ApplyInverse undoes the two steps in
        // reverse order.
        Vector32 rotated = Vector32.Rotate(ref point, ref placement.transform);
        Vector32.Add(ref rotated, ref placement.scalar, out result);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector32 Apply(ref Placement placement, ref Vector32 point)
    {
        Apply(ref placement, ref point, out var result);
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector32 Apply(ref Vector32 point)
    {
        Apply(ref this, ref point, out var result);
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public Vector32 Apply(Vector32 point)
    {
        Apply(ref this, ref point, out var result);
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static bool AreEqual(ref Placement a, ref Placement b)
    {
        // Both parts must match, and how close counts as equal is decided by Vector42.AreEqual and
        // Vector32.AreEqual.
        if (Vector42.AreEqual(ref a.transform, ref b.transform))
        {
            return Vector32.AreEqual(ref a.scalar, ref b.scalar);
        }

        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static bool operator ==(Placement a, Placement b)
    {
        return AreEqual(ref a, ref b);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static bool operator !=(Placement a, Placement b)
    {
        return !AreEqual(ref a, ref b);
    }

    public override int GetHashCode()
    {
        return transform.GetHashCode() ^ scalar.GetHashCode();
    }

    public bool Equals(Placement other)
    {
        return AreEqual(ref this, ref other);
    }

    public override bool Equals(object obj)
    {
        if (obj is Placement other) return AreEqual(ref this, ref other);
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ApplyInverse(ref Placement placement, ref Vector32 point, out Vector32 result)
    {
        // The reverse of Apply: the offset is subtracted first, then the inverse rotation is
        // applied. The inverse is computed on every call.
        Vector32 shifted = Vector32.Subtract(ref point, ref placement.scalar);
        Vector42 inverse = Vector42.Invert(ref placement.transform);
        Vector32.Rotate(ref shifted, ref inverse, out result);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector32 ApplyInverse(ref Placement placement, ref Vector32 point)
    {
        ApplyInverse(ref placement, ref point, out var result);
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector32 ApplyInverse(ref Vector32 point)
    {
        ApplyInverse(ref this, ref point, out var result);
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public Vector32 ApplyInverse(Vector32 point)
    {
        ApplyInverse(ref this, ref point, out var result);
        return result;
    }
}
