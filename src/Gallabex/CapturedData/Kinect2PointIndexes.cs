namespace Gallabex.CapturedData
{
    /// <summary>
    /// Indexes of the face points of the face body model.
    /// </summary>
    public enum Kinect2PointIndexes
    {
        EyeLeft = 0,
        EyeRight = 1,
        Nose = 2,
        MouthCornerLeft = 3,
        MouthCornerRight = 4
    }
}
