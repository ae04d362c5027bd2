/// <summary>
/// Stored as Int32 in scan files. A scan part without a stored model gets one from its depth frame
/// size.
/// </summary>
public enum SensorModel
{
    Kinect2,
    AzureKinect
}
