/// <summary>
/// Six independent doubles: four edges plus width and height, none computed from the others.
/// </summary>
internal struct Bounds6
{
    public System.Double Left;
    public System.Double Top;
    public System.Double Right;
    public System.Double Bottom;
    public System.Double Width;
    public System.Double Height;
}
