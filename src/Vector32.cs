using System;

/// <summary>
/// A 3-D vector or point of doubles (metres in camera space).
/// </summary>
public struct Vector32
{
    public double X;
    public double Y;
    public double Z;

    public Vector32(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public Vector32(Vector32 other)
    {
        X = other.X;
        Y = other.Y;
        Z = other.Z;
    }

    public static readonly Vector32 Zero = new Vector32(0d, 0d, 0d);
    public static readonly Vector32 UnitX = new Vector32(1d, 0d, 0d);
    public static readonly Vector32 UnitY = new Vector32(0d, 1d, 0d);
    public static readonly Vector32 UnitZ = new Vector32(0d, 0d, 1d);

    /// <summary>
    /// All components NaN.
    /// </summary>
    public static readonly Vector32 Undefined = new Vector32(double.NaN, double.NaN, double.NaN);

    /// <summary>
    /// Root mean square of the three components.
    /// </summary>
    public double RootMeanSquare => Math.Sqrt((X * X + Y * Y + Z * Z) / 3d);

    public Vector32 ToVector()
    {
        // Returns a copy, since Vector32 is a struct.
        return this;
    }

    public double Length()
    {
        return Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    public double LengthSquared()
    {
        return X * X + Y * Y + Z * Z;
    }

    public double Dot(Vector32 other)
    {
        return X * other.X + Y * other.Y + Z * other.Z;
    }

    /// <summary>
    /// Scales this vector to unit length.
    /// </summary>
    public void Normalize()
    {
        // A zero vector gives NaN in every component, as 0 / 0 is NaN.
        double length = Length();
        X /= length;
        Y /= length;
        Z /= length;
    }

    public void Negate()
    {
        X = -X;
        Y = -Y;
        Z = -Z;
    }

    public void Scale(double factor)
    {
        X *= factor;
        Y *= factor;
        Z *= factor;
    }

    public void Divide(double divisor)
    {
        // A divisor of zero gives infinite components, or NaN where a component is zero.
        X /= divisor;
        Y /= divisor;
        Z /= divisor;
    }

    public void Add(Vector32 other)
    {
        // Only the local copy is passed by reference; the caller's argument is not changed.
        Add(ref other);
    }

    public void Add(ref Vector32 other)
    {
        X += other.X;
        Y += other.Y;
        Z += other.Z;
    }

    /// <summary>
    /// Rotates this vector by the unit quaternion.
    /// </summary>
    public void Rotate(ref Vector42 rotation)
    {
        // This may be both input and output: the static Rotate copies the components into locals
        // and assigns the result only once.
        Rotate(ref this, ref rotation, out this);
    }

    public static Vector32 Normalize(Vector32 vector)
    {
        vector.Normalize();
        return vector;
    }

    public static double Distance(Vector32 a, Vector32 b)
    {
        return Math.Sqrt(DistanceSquared(ref a, ref b));
    }

    public static double DistanceSquared(Vector32 a, Vector32 b)
    {
        return DistanceSquared(ref a, ref b);
    }

    public static double DistanceSquared(ref Vector32 a, ref Vector32 b)
    {
        double dx = a.X - b.X;
        double dy = a.Y - b.Y;
        double dz = a.Z - b.Z;
        return dx * dx + dy * dy + dz * dz;
    }

    public static double Dot(Vector32 a, Vector32 b)
    {
        return Dot(ref a, ref b);
    }

    public static double Dot(ref Vector32 a, ref Vector32 b)
    {
        return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    public static Vector32 Cross(Vector32 a, Vector32 b)
    {
        return Cross(ref a, ref b);
    }

    public static Vector32 Cross(ref Vector32 a, ref Vector32 b)
    {
        return new Vector32(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    }

    /// <summary>
    /// Unsigned angle between the two vectors in radians, 0 to π.
    /// </summary>
    public static double AngleBetween(Vector32 a, Vector32 b)
    {
        // Atan2 of |a × b| and a · b stays accurate near 0 and π, where Acos of the cosine loses
        // precision, and needs neither vector normalized. Example: UnitX and UnitY give π/2; a
        // zero vector gives 0.
        return Math.Atan2(Cross(ref a, ref b).Length(), Dot(ref a, ref b));
    }

    public static Vector32 Lerp(Vector32 a, Vector32 b, double amount)
    {
        // Amount is not clamped: 2 gives a point beyond b. Example: a (0, 0, 0), b (2, 0, 0) and
        // amount 0.5 give (1, 0, 0).
        return a + (b - a) * amount;
    }

    public static bool AreEqual(ref Vector32 a, ref Vector32 b)
    {
        // Exact comparison: a NaN component never equals itself, so Undefined == Undefined is
        // false, and Equals agrees.
        return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    }

    public static void Add(ref Vector32 a, ref Vector32 b, out Vector32 result)
    {
        result = new Vector32(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public static Vector32 Subtract(ref Vector32 a, ref Vector32 b)
    {
        return new Vector32(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public static Vector32 Rotate(Vector32 vector, Vector42 rotation)
    {
        Rotate(ref vector, ref rotation, out Vector32 result);
        return result;
    }

    public static Vector32 Rotate(Vector32 vector, ref Vector42 rotation)
    {
        Rotate(ref vector, ref rotation, out Vector32 result);
        return result;
    }

    public static Vector32 Rotate(ref Vector32 vector, ref Vector42 rotation)
    {
        Rotate(ref vector, ref rotation, out Vector32 result);
        return result;
    }

    /// <summary>
    /// Rotates the vector by the unit quaternion (q v q⁻¹).
    /// </summary>
    public static void Rotate(ref Vector32 vector, ref Vector42 rotation, out Vector32 result)
    {
        // v' = v + 2w (u × v) + 2 u × (u × v), with u the vector part of the quaternion.
        double x = vector.X;
        double y = vector.Y;
        double z = vector.Z;
        // tx, ty, tz are t = 2 (u × v); the result below is v + w t + u × t. This holds only for a
        // unit quaternion; any other quaternion also scales the vector.
        double tx = 2d * (rotation.Y * z - rotation.Z * y);
        double ty = 2d * (rotation.Z * x - rotation.X * z);
        double tz = 2d * (rotation.X * y - rotation.Y * x);
        result = new Vector32(
            x + rotation.W * tx + (rotation.Y * tz - rotation.Z * ty),
            y + rotation.W * ty + (rotation.Z * tx - rotation.X * tz),
            z + rotation.W * tz + (rotation.X * ty - rotation.Y * tx));
    }

    public static Vector32 operator +(Vector32 a, Vector32 b)
    {
        return new Vector32(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public static Vector32 operator -(Vector32 a, Vector32 b)
    {
        return new Vector32(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public static Vector32 operator -(Vector32 a)
    {
        return new Vector32(-a.X, -a.Y, -a.Z);
    }

    public static Vector32 operator *(Vector32 a, double factor)
    {
        return new Vector32(a.X * factor, a.Y * factor, a.Z * factor);
    }

    public static Vector32 operator *(double factor, Vector32 a)
    {
        return new Vector32(a.X * factor, a.Y * factor, a.Z * factor);
    }

    public static Vector32 operator /(Vector32 a, double divisor)
    {
        return new Vector32(a.X / divisor, a.Y / divisor, a.Z / divisor);
    }

    public static bool operator ==(Vector32 a, Vector32 b)
    {
        return AreEqual(ref a, ref b);
    }

    public static bool operator !=(Vector32 a, Vector32 b)
    {
        return !AreEqual(ref a, ref b);
    }

    public override bool Equals(object obj)
    {
        return obj is Vector32 other && AreEqual(ref this, ref other);
    }

    public override int GetHashCode()
    {
        // The multipliers mix the components, so vectors with swapped components usually hash
        // apart.
        return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    }
}
