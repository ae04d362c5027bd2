/// <summary>
/// ResultBase that adds a read-only list of Point2D items beside the payload.
/// </summary>
internal sealed class ResultWithItems : ResultBase
{
    public System.Collections.Generic.IReadOnlyList<Point2D> Items;
}
