/// <summary>
/// Stores an integer setting through the base class's resolver under its name, clamping every write
/// to Min and Max, and Refresh writes the constructor value p back through that clamped setter.
/// </summary>
public sealed class BoundedIntSetting : ValueBinding<int>
{
    private readonly int _P;
    private int _Min;
    private int _Max;
    public BoundedIntSetting(RegistrySettingsStore SettableRawDataModelService, string propertyName, int p, string contextname = null) : base(SettableRawDataModelService, propertyName, contextname)
    {
        _P = p;
    }
    public override int Value
    {
        get 
        {
            return GetResolver().LoadValue(_P, GetName());
        }
        set
        {
            // Min is checked before Max, so if Min exceeds Max the saved value is Max; both bounds
            // start at 0.
            if (value < Min)
                value = Min;
            if (value > Max)
                value = Max;

            GetResolver().SaveValue(value, GetName());
        }
    }
    public override void Refresh()
    {
        Value = _P;
    }

    public int Min { get => _Min; set => _Min = value; }
    public int Max { get => _Max; set => _Max = value; }
}
