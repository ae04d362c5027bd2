/// <summary>
/// State holder that can also commit, and whose GetValue returns T0, hiding the object-typed one.
/// </summary>
internal interface IValueHolder<T0> : IStateHolder, IRefreshable
{
    [System.Runtime.CompilerServices.SpecialName]
    new T0 GetValue();
}
