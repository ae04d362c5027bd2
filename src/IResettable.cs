/// <summary>
/// Single-method contract exposing a parameterless Reset that returns nothing.
/// </summary>
internal interface IResettable
{
    void Reset();
}
