/// <summary>
/// Untyped state with a readiness check, an object value and a Refresh call.
/// </summary>
internal interface IStateHolder
{
    System.Boolean IsReady();
    System.Object GetValue();
    void Refresh();
}
