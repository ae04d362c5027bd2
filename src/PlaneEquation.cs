using System;

/// <summary>
/// A plane X·x + Y·y + Z·z + W = 0: normal (X, Y, Z) and offset W, in camera space (the sensor's
/// floor plane). The default value, with a zero normal, is not valid.
/// </summary>
public struct PlaneEquation
{
    public double X;
    public double Y;
    public double Z;
    public double W;

    /// <summary>
    /// The four values X, Y, Z, W in that order.
    /// </summary>
    public PlaneEquation(double[] values)
    {
        X = values[0];
        Y = values[1];
        Z = values[2];
        W = values[3];
    }

    public static readonly PlaneEquation Invalid = default(PlaneEquation);

    /// <summary>
    /// The plane-local direction that the camera's X axis, laid onto the plane, maps to (see
    /// Placement.Create).
    /// </summary>
    public static readonly Vector32 ReferenceAxis = Vector32.UnitX;

    /// <summary>
    /// The offset, the same value as W.
    /// </summary>
    public double D
    {
        get { return W; }
        set { W = value; }
    }

    /// <summary>
    /// The offset, the same value as W.
    /// </summary>
    public double P => W;

    /// <summary>
    /// X, Y, Z, W by index 0 to 3.
    /// </summary>
    public double this[int index]
    {
        get
        {
            switch (index)
            {
                case 0: return X;
                case 1: return Y;
                case 2: return Z;
                case 3: return W;
                default: throw new IndexOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// True when the normal is not zero and all four values are finite.
    /// </summary>
    public bool IsValid
    {
        get
        {
            double sum = X + Y + Z + W;
            return (X != 0d || Y != 0d || Z != 0d) && !double.IsNaN(sum) && !double.IsInfinity(sum);
        }
    }

    public Vector32 GetNormal()
    {
        return new Vector32(X, Y, Z);
    }

    /// <summary>
    /// The plane equation at the point: X·x + Y·y + Z·z + W.
    /// </summary>
    public double Dot(Vector32 point)
    {
        return X * point.X + Y * point.Y + Z * point.Z + W;
    }

    /// <summary>
    /// Distance of the point from the plane, positive on the side the normal points to.
    /// </summary>
    public double GetSignedDistance(Vector32 point)
    {
        return Dot(point) / GetNormal().Length();
    }

    /// <summary>
    /// The foot of the perpendicular from the point onto the plane.
    /// </summary>
    public Vector32 ProjectPoint(Vector32 point)
    {
        return ProjectPoint(ref point);
    }

    public Vector32 ProjectPoint(ref Vector32 point)
    {
        Vector32 normal = GetNormal();
        return point - normal * (Dot(point) / normal.LengthSquared());
    }

    /// <summary>
    /// Angle in degrees between the direction and the plane, positive when the direction points
    /// to the side of the normal.
    /// </summary>
    public double GetTiltAngle(Vector32 direction)
    {
        Vector32 normal = GetNormal();
        double angle = Math.Atan2(Vector32.Dot(ref normal, ref direction), Vector32.Cross(ref normal, ref direction).Length());
        return angle * (180d / Math.PI);
    }

    /// <summary>
    /// Maps plane-local coordinates to camera space. The local origin is the point of the plane
    /// nearest the camera origin, local Y is the normal, local X is the camera's X axis laid onto
    /// the plane, and local Z completes a right-handed frame. Placement.Create(plane) is the
    /// inverse of this map.
    /// </summary>
    public Vector32 ToWorld(Vector32 local)
    {
        Vector32 axisY = Vector32.Normalize(GetNormal());
        Vector32 axisX = Vector32.Normalize(Vector32.UnitX - axisY * Vector32.Dot(Vector32.UnitX, axisY));
        Vector32 axisZ = Vector32.Cross(axisX, axisY);
        Vector32 origin = ProjectPoint(Vector32.Zero);
        return origin + axisX * local.X + axisY * local.Y + axisZ * local.Z;
    }

    /// <summary>
    /// Signed angle in radians about +Y that turns the part of direction lying in the XZ plane
    /// onto the part of reference lying there.
    /// </summary>
    public static double AngleBetween(Vector32 reference, Vector32 direction)
    {
        // Turning by θ about +Y maps the heading atan2(-z, x) to heading + θ.
        return Math.Atan2(-reference.Z, reference.X) - Math.Atan2(-direction.Z, direction.X);
    }

    /// <summary>
    /// The normalized plane, or Invalid when the plane is not valid.
    /// </summary>
    public static PlaneEquation Sanitize(PlaneEquation plane)
    {
        return plane.IsValid ? Normalize(plane) : Invalid;
    }

    public static PlaneEquation Normalize(PlaneEquation plane)
    {
        plane.Normalize();
        return plane;
    }

    /// <summary>
    /// Scales all four values so that the normal has unit length; the plane stays the same.
    /// </summary>
    public void Normalize()
    {
        double length = GetNormal().Length();
        X /= length;
        Y /= length;
        Z /= length;
        W /= length;
    }
}
