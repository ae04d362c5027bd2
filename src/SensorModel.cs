/// <summary>
/// Stored as Int32 in scan files. Bit24 and Bgr32 are the same values as Kinect2 and AzureKinect;
/// a scan part without a stored model picks one of them from its depth frame size.
/// </summary>
public enum SensorModel
{
    Kinect2,
    AzureKinect,
    Bit24 = Kinect2,
    Bgr32 = AzureKinect
}
