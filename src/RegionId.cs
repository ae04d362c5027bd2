/// <summary>
/// Values 1 to 4; the default 0 means no region. Ids vote into five slots, one per value.
/// </summary>
public enum RegionId
{
    BorderTop = 1,
    TopX = 2,
    BottomTop = 3,
    BorderBottom = 4
}
