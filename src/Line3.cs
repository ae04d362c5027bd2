/// <summary>
/// A straight line through an anchor point along a direction.
/// </summary>
public struct Line3
{
    private readonly Vector32 direction;
    private readonly Vector32 anchor;

    public Line3(Vector32 direction, Vector32 anchor)
    {
        this.direction = direction;
        this.anchor = anchor;
    }

    /// <summary>
    /// True when the direction is neither zero nor NaN nor infinite.
    /// </summary>
    public bool IsValid
    {
        get
        {
            double lengthSquared = direction.LengthSquared();
            return lengthSquared > 0d && !double.IsInfinity(lengthSquared);
        }
    }

    /// <summary>
    /// The point of the line nearest to the given point.
    /// </summary>
    public Vector32 Project(Vector32 point)
    {
        return Project(ref point);
    }

    public Vector32 Project(ref Vector32 point)
    {
        double along = Vector32.Dot(point - anchor, direction) / direction.LengthSquared();
        return anchor + direction * along;
    }
}
