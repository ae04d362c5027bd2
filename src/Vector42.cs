using System;

/// <summary>
/// A rotation quaternion: vector part X, Y, Z and scalar part W. The product a * b rotates by b
/// first, then by a.
/// </summary>
public struct Vector42
{
    public double X;
    public double Y;
    public double Z;
    public double W;

    public Vector42(double x, double y, double z, double w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }

    public static readonly Vector42 Identity = new Vector42(0d, 0d, 0d, 1d);

    /// <summary>
    /// All four components zero; not a rotation.
    /// </summary>
    public static readonly Vector42 Zero = new Vector42(0d, 0d, 0d, 0d);

    /// <summary>
    /// Rotation by the angle (radians, right-handed) about the axis.
    /// </summary>
    public static Vector42 Rotation(Vector32 axis, double angle)
    {
        axis.Normalize();
        double sin = Math.Sin(angle * 0.5);
        return new Vector42(axis.X * sin, axis.Y * sin, axis.Z * sin, Math.Cos(angle * 0.5));
    }

    /// <summary>
    /// The shortest rotation that turns the direction from onto the direction to. When the two
    /// point in opposite directions, the half turn is taken about fallbackAxis, or about an axis
    /// perpendicular to from when fallbackAxis is null.
    /// </summary>
    public static Vector42 RotationBetween(Vector32 from, Vector32 to, Vector32? fallbackAxis)
    {
        from.Normalize();
        to.Normalize();
        double cos = Vector32.Dot(ref from, ref to);
        if (cos >= 1d - 1e-9)
        {
            return Identity;
        }

        if (cos <= -1d + 1e-9)
        {
            if (fallbackAxis.HasValue)
            {
                return Rotation(fallbackAxis.Value, Math.PI);
            }

            Vector32 axis = Vector32.Cross(Vector32.UnitX, from);
            if (axis.LengthSquared() < 1e-12)
            {
                axis = Vector32.Cross(Vector32.UnitY, from);
            }

            return Rotation(axis, Math.PI);
        }

        Vector32 cross = Vector32.Cross(ref from, ref to);
        Vector42 result = new Vector42(cross.X, cross.Y, cross.Z, 1d + cos);
        result.Normalize();
        return result;
    }

    /// <summary>
    /// Spherical interpolation along the shorter arc: amount 0 gives a, 1 gives b.
    /// </summary>
    public static Vector42 Slerp(Vector42 a, Vector42 b, double amount)
    {
        double cos = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
        double sign = 1d;
        if (cos < 0d)
        {
            cos = -cos;
            sign = -1d;
        }

        double weightA;
        double weightB;
        if (cos > 1d - 1e-9)
        {
            weightA = 1d - amount;
            weightB = amount;
        }
        else
        {
            double angle = Math.Acos(cos);
            double sin = Math.Sin(angle);
            weightA = Math.Sin((1d - amount) * angle) / sin;
            weightB = Math.Sin(amount * angle) / sin;
        }

        weightB *= sign;
        Vector42 result = new Vector42(
            weightA * a.X + weightB * b.X,
            weightA * a.Y + weightB * b.Y,
            weightA * a.Z + weightB * b.Z,
            weightA * a.W + weightB * b.W);
        result.Normalize();
        return result;
    }

    public static Vector42 Invert(ref Vector42 rotation)
    {
        Vector42 result = rotation;
        result.Invert();
        return result;
    }

    public static bool AreEqual(ref Vector42 a, ref Vector42 b)
    {
        return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
    }

    /// <summary>
    /// Replaces this quaternion by its inverse.
    /// </summary>
    public void Invert()
    {
        double lengthSquared = X * X + Y * Y + Z * Z + W * W;
        X = -X / lengthSquared;
        Y = -Y / lengthSquared;
        Z = -Z / lengthSquared;
        W = W / lengthSquared;
    }

    public void Normalize()
    {
        double length = Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        X /= length;
        Y /= length;
        Z /= length;
        W /= length;
    }

    /// <summary>
    /// Appends the rotation: afterwards this rotates as before, then by the given rotation.
    /// </summary>
    public void Concatenate(ref Vector42 rotation)
    {
        this = rotation * this;
    }

    public void Concatenate(Vector42 rotation)
    {
        Concatenate(ref rotation);
    }

    public static Vector42 operator *(Vector42 a, Vector42 b)
    {
        return new Vector42(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
            a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
    }

    public static bool operator ==(Vector42 a, Vector42 b)
    {
        return AreEqual(ref a, ref b);
    }

    public static bool operator !=(Vector42 a, Vector42 b)
    {
        return !AreEqual(ref a, ref b);
    }

    public override bool Equals(object obj)
    {
        return obj is Vector42 other && AreEqual(ref this, ref other);
    }

    public override int GetHashCode()
    {
        return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919) ^ (W.GetHashCode() * 104729);
    }
}
