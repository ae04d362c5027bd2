namespace Gallabex.CapturedData
{
    public enum BodyModelId
    {
        Kinect2,
        /// <summary>
        /// Adds the face points and the six face detection states.
        /// </summary>
        Kinect2WithFace
    }
}
