/// <summary>
/// Two-value mode: Default is zero, so an unset field reads as Default; Sensor is one.
/// </summary>
internal enum CaptureMode : System.Int32
{
    Default = 0,
    Sensor = 1,
}
