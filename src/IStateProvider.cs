/// <summary>
/// Supplies an IStateHolder through its single GetState method.
/// </summary>
internal interface IStateProvider
{
    IStateHolder GetState();
}
