/// <summary>
/// Detection state of one body feature, stored as a byte.
/// </summary>
public enum JointState : byte
{
    None,
    Partial,
    Full
}
