namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// Left and right areas come in pairs 1-2, 3-4, ..., as DiscomfortAreaExtensions.GetPairedArea
    /// expects; the areas without a side follow them.
    /// </summary>
    public enum DiscomfortArea
    {
        LeftShoulder = 1,
        RightShoulder,
        LeftUpperArm,
        RightUpperArm,
        LeftElbow,
        RightElbow,
        LeftLowerArm,
        RightLowerArm,
        LeftWristAndHand,
        RightWristAndHand,
        LeftHip,
        RightHip,
        LeftThigh,
        RightThigh,
        LeftKnee,
        RightKnee,
        LeftShin,
        RightShin,
        LeftAnkleAndFoot,
        RightAnkleAndFoot,
        NeckAndHead,
        ThoracicSpine,
        LowerBack,
        GroinAndLoins,
    }
}
