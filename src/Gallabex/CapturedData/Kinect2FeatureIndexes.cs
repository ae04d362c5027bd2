namespace Gallabex.CapturedData
{
    /// <summary>
    /// Indexes of the per-frame detection states. The plain body model uses the six hand states,
    /// the face model all twelve; the joint renderer reads 6 and 7 for the eyes and 11 for the
    /// mouth corners.
    /// </summary>
    public enum Kinect2FeatureIndexes
    {
        HandLeftOpen = 0,
        HandLeftClosed = 1,
        HandLeftLasso = 2,
        HandRightOpen = 3,
        HandRightClosed = 4,
        HandRightLasso = 5,
        LeftEyeClosed = 6,
        RightEyeClosed = 7,
        LookingAway = 8,
        WearingGlasses = 9,
        MouthMoved = 10,
        MouthOpen = 11
    }
}
