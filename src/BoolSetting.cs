using Gallabex.BaseDataTypes;
using Gallabex.Utilities;
 
public sealed class BoolSetting : ValueBinding<bool>
{
    private readonly bool defaultValue;
 
    public BoolSetting(RegistrySettingsStore package, string name, bool defaultValue, string description = null)
        : base(package, name, description)
    {
        this.defaultValue = defaultValue;
    }
 
    public override bool Value
    {
        get
        {
            return this.GetResolver().LoadValue(this.defaultValue, this.GetName());
        }
        set
        {
            this.GetResolver().SaveValue(value, this.GetName());
        }
    }
 
    public override void Refresh()
    {
        this.Value = this.defaultValue;
    }
}
