/// <summary>
/// Numbers body regions from one to seven, with zero as Unknown; each member's Description
/// attribute holds its display label, and Unknown's label is a dash.
/// </summary>
public enum BodySegment : System.Int32
{
    [System.ComponentModel.Description("-")]
    Unknown = 0,
    [System.ComponentModel.Description("Spine")]
    Spine = 1,
    [System.ComponentModel.Description("Neck")]
    Neck = 2,
    [System.ComponentModel.Description("Head")]
    Head = 3,
    [System.ComponentModel.Description("Left Arm")]
    LeftArm = 4,
    [System.ComponentModel.Description("Right Arm")]
    RightArm = 5,
    [System.ComponentModel.Description("Left Leg")]
    LeftLeg = 6,
    [System.ComponentModel.Description("Right Leg")]
    RightLeg = 7,
}
