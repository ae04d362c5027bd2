/// <summary>
/// Typed IStateProvider whose GetState hides the base one and returns an IValueHolder of T0.
/// </summary>
internal interface ITypedProvider<T0> : IStateProvider
{
    new IValueHolder<T0> GetState();
}
