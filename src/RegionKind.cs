/// <summary>
/// AllRejected comes first, so it is the default value.
/// </summary>
public enum RegionKind
{
    AllRejected,
    AllRejectedPartialOverlap
}
