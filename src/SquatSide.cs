/// <summary>
/// Left is 0 and therefore the default.
/// </summary>
public enum SquatSide
{
    Left,
    Right,
    Both
}
