/// <summary>
/// Holds a device's model, hardware serial number and depth camera geometry as settable properties.
/// </summary>
internal sealed class DeviceInfo
{
    public string Model { get; set; }

    public string HardwareSerialNumber { get; set; }

    public CameraView DepthCameraGeometry { get; set; }
}
