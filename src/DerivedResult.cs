/// <summary>
/// A ResultBase that also records, in Owner, the FrameRange it belongs to.
/// </summary>
internal sealed class DerivedResult : ResultBase
{
    public FrameRange Owner;
}
