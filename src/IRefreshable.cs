/// <summary>
/// Single-method contract whose Commit takes no arguments and returns nothing.
/// </summary>
internal interface IRefreshable
{
    void Commit();
}
