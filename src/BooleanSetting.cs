using Properties = Gallabex.BaseDataTypes.Properties;

public sealed class BooleanSetting : ValueBinding<bool>
{
    private bool defaultValue;
    /// <summary>
    /// Volatile, so a value written on one thread is visible to reads on other threads.
    /// </summary>
    private volatile bool value;

    #region Constructors

    public BooleanSetting(RegistrySettingsStore scope, string descriptiveName, bool defaultValue, string unit = null)
    : base(scope, descriptiveName, unit)
    {
        this.defaultValue = defaultValue;
        // The default is passed to the load together with the setting's name.
        this.value = this.GetResolver().LoadValue(defaultValue, this.GetName());
    }

    #endregion

    #region Properties

    public override bool Value
    {
        get { return this.value; }
        // Every assignment is written to the store, even when the value does not change.
        set
        {
            this.value = value;
            this.GetResolver().SaveValue(value, this.GetName());
        }
    }

    #endregion

    /// <summary>
    /// Assigning through Value also writes the default back to the store.
    /// </summary>
    public override void Refresh()
    {
        this.Value = this.defaultValue;
    }
}
