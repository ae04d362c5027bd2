/// <summary>
/// The fields hold radians, while the Get and Set methods work in degrees.
/// </summary>
internal struct EulerAngles
{
    public double Roll;
    public double Pitch;
    public double Yaw;
    public double GetRoll()
    {
        return AngleConverter.ToDegrees(this.Roll);
    }
    public void SetRoll(double value)
    {
        this.Roll = AngleConverter.ToRadians(value);
    }
    public double GetPitch()
    {
        return AngleConverter.ToDegrees(this.Pitch);
    }
    public void SetPitch(double value)
    {
        this.Pitch = AngleConverter.ToRadians(value);
    }
    public double GetYaw()
    {
        return AngleConverter.ToDegrees(this.Yaw);
    }
    public void SetYaw(double value)
    {
        this.Yaw = AngleConverter.ToRadians(value);
    }
    /// <summary>
    /// Roll, pitch and yaw come back in radians. Pitch comes from Asin, so it stays within ±π/2,
    /// while the Atan2 results lie in (-π, π].
    /// </summary>
    public static EulerAngles FromQuaternion(Vector42 quaternion)
    {
        // Normalizing first is required because the formulas below hold only for a unit
        // quaternion.
        quaternion.Normalize();
        return new EulerAngles
        {
            Yaw = System.Math.Atan2(2d * (quaternion.W * quaternion.X + quaternion.Y * quaternion.Z), quaternion.W * quaternion.W - quaternion.X * quaternion.X - quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z),
            Pitch = -System.Math.Asin(2d * (quaternion.X * quaternion.Z - quaternion.W * quaternion.Y)),
            Roll = System.Math.Atan2(2d * (quaternion.W * quaternion.Z + quaternion.X * quaternion.Y), quaternion.W * quaternion.W + quaternion.X * quaternion.X - quaternion.Y * quaternion.Y - quaternion.Z * quaternion.Z)
        };
    }
}
