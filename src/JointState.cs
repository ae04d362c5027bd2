/// <summary>
/// Detection state of one body feature, stored as a byte. Completed is the same value as Full, so
/// a state merged from two full states still reads as completed.
/// </summary>
public enum JointState : byte
{
    None,
    Partial,
    Full,
    Completed = Full
}
