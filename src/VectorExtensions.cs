using System;
using SharpDX;

/// <summary>
/// Conversions between the project's double-precision vectors and SharpDX's float vectors, and the
/// float rotations the renderers use.
/// </summary>
internal static class VectorExtensions
{
    public static Vector3 ToVector3(this Vector32 vector)
    {
        return new Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);
    }

    public static Quaternion ToQuaternion(this Vector42 rotation)
    {
        return new Quaternion((float)rotation.X, (float)rotation.Y, (float)rotation.Z, (float)rotation.W);
    }

    public static Vector32 ToPoint3D(this Vector3 vector)
    {
        return new Vector32(vector.X, vector.Y, vector.Z);
    }

    /// <summary>
    /// The shortest rotation that turns the direction from onto the direction to; when the two
    /// point in opposite directions, the half turn is taken about fallbackAxis.
    /// </summary>
    public static Quaternion RotationBetween(Vector3 from, Vector3 to, Vector3 fallbackAxis)
    {
        from.Normalize();
        to.Normalize();
        float cos = Vector3.Dot(from, to);
        if (cos >= 1f - 1e-6f)
        {
            return Quaternion.Identity;
        }
        if (cos <= -1f + 1e-6f)
        {
            return Quaternion.RotationAxis(Vector3.Normalize(fallbackAxis), MathUtil.Pi);
        }
        Vector3 cross = Vector3.Cross(from, to);
        Quaternion result = new Quaternion(cross, 1f + cos);
        result.Normalize();
        return result;
    }

    /// <summary>
    /// The unsigned angle between the two directions, in radians (0 to π).
    /// </summary>
    public static float AngleBetween(Vector3 a, Vector3 b)
    {
        return (float)Math.Atan2(Vector3.Cross(a, b).Length(), Vector3.Dot(a, b));
    }

    /// <summary>
    /// Takes a direction given relative to the camera (x right, y up, z towards the viewer) into
    /// the world, so that a light set this way keeps its place on screen while the camera moves.
    /// </summary>
    public static Vector3 OrientToView(Vector3 direction, ICameraView camera)
    {
        return Vector3.Normalize(Vector3.TransformNormal(direction, Matrix.Invert(camera.View)));
    }
}
