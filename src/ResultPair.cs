/// <summary>
/// Pairs a Size3 with an Orientation in readonly fields set by the constructor.
/// </summary>
public class ResultPair
{
    public readonly Size3 Primary;

    public readonly Orientation Secondary;

    public ResultPair(Size3 primary, Orientation secondary)
    {
        this.Primary = primary;
        this.Secondary = secondary;
    }
}
