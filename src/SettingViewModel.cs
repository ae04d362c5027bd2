/*
 * Presents one organisational-unit setting for editing. LoadAsync reads the effective value,
 * override flag and source unit from an OrgUnitSettingsCache and keeps that result as a baseline.
 * User edits through Value mark the setting as overridden and are validated by the setting's
 * SettingRule, with the message exposed through IDataErrorInfo. Commit compares the current state
 * with the baseline captured by LoadAsync, so it is meant to run after a load. It then either
 * writes the value or removes the setting.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;
using Gallabex.Properties;

public abstract class SettingViewModel : ObservableObject, IDataErrorInfo
{
    private readonly SettingRule validator;
    private readonly SettingCode settingCode;
    private readonly bool isEditable;
    private readonly string title;

    /// <summary>
    /// Current edited value. It is set through SetValue so that loading or reverting does not mark
    /// the setting as overridden.
    /// </summary>
    private object value;
    private bool isOverridenLocally;
    /// <summary>
    /// Result from the last load. HasChangedFromDefault uses it as the baseline.
    /// </summary>
    private OrgUnitSettingsCache.SettingResult<object> settingsValue;
    /// <summary>
    /// Value that OnRemovingLocalValue restores when the local override is dropped.
    /// </summary>
    private object localValue;

    private readonly RelayCommand removeLocalValueCommand;

    private OrgUnitCode settingsSource;
    private string settingsSourceName;

    private string error;

    protected SettingViewModel(
        SettingDefinition setting,
        bool isEditable)
    {
        this.isEditable = isEditable;

        this.settingCode = setting.GetCode();
        this.validator = setting.GetValidator();
        this.title = setting.GetDisplayName(null);

        this.removeLocalValueCommand =
            new RelayCommand(
                this.OnRemovingLocalValue,
                this.CanRemoveLocalValue);
    }

    protected SettingRule GetValidator()
    {
        return this.validator;
    }

    public async Task LoadAsync(OrgUnitSettingsCache source, Func<OrgUnitCode, string> nameSelector)
    {
        OrgUnitSettingsCache.SettingResult<object> settingsValue =
            await this.GetValueResultAsync(source);

        // The private SetValue is used here because the public setter would force
        // IsOverridenLocally to true; the flag is taken from the result instead.
        this.SetValue(settingsValue.Value);
        this.IsOverridenLocally = settingsValue.IsOverridden;

        object loadedLocalValue;
        // An overridden setting fetches its value from the source separately. Otherwise the
        // effective value serves as the value to restore.
        if (settingsValue.IsOverridden)
        {
            loadedLocalValue =
                await this.GetOverriddenValueAsync(source);
        }
        else
        {
            loadedLocalValue = settingsValue.Value;
        }

        this.SetLocalValue(loadedLocalValue);
        this.SetOrgUnitCode(settingsValue.Unit);
        if (settingsValue.Unit != null)
        {
            // If nameSelector is null or returns null, the name falls back to the explicit string
            // conversion of the unit code.
            this.SetSourceName(nameSelector?.Invoke(settingsValue.Unit) ?? (string)settingsValue.Unit);
        }

        this.SetValueResult(settingsValue);
    }

    public void Commit(OrgUnitSettingsCache source)
    {
        // Nothing is written when neither the value nor the override flag differs from what was
        // loaded.
        if (!this.HasChangedFromDefault())
        {
            return;
        }

        if (this.IsOverridenLocally)
        {
            this.PersistValue(source);
            return;
        }

        // A setting that is not overridden is removed from the source rather than written.
        source.RemoveSetting(this.SettingCode);
    }

    public SettingCode SettingCode
    {
        get
        {
            return this.settingCode;
        }
    }

    public bool IsEditable
    {
        get
        {
            return this.isEditable;
        }
    }

    public string Title
    {
        get
        {
            return this.title;
        }
    }

    public object Value
    {
        get
        {
            return this.value;
        }

        set
        {
            // Any assignment marks the setting as overridden, even one that leaves the value
            // unchanged.
            this.SetValue(value);
            this.IsOverridenLocally = true;
        }
    }

    public bool IsOverridenLocally
    {
        get
        {
            return this.isOverridenLocally;
        }

        private set
        {
            this.SetProperty(value, ref this.isOverridenLocally, nameof(this.IsOverridenLocally));
        }
    }

    protected OrgUnitSettingsCache.SettingResult<object> GetValueResult()
    {
        return this.settingsValue;
    }

    private void SetValueResult(OrgUnitSettingsCache.SettingResult<object> newValue)
    {
        this.settingsValue = newValue;
    }

    protected object GetLocalValue()
    {
        return this.localValue;
    }

    protected void SetLocalValue(object newValue)
    {
        this.localValue = newValue;
    }

    public ICommand RemoveLocalValueCommand
    {
        get
        {
            return this.removeLocalValueCommand;
        }
    }

    protected OrgUnitCode GetOrgUnitCode()
    {
        return this.settingsSource;
    }

    protected void SetOrgUnitCode(OrgUnitCode newValue)
    {
        this.settingsSource = newValue;
    }

    protected string GetSourceName()
    {
        return this.settingsSourceName;
    }

    protected void SetSourceName(string newValue)
    {
        // Raises EffectiveSourceName only on a real change, because that property reads this name.
        if (newValue != this.settingsSourceName)
        {
            this.settingsSourceName = newValue;
            this.OnPropertyChanged(nameof(this.EffectiveSourceName));
        }
    }

    public string EffectiveSourceName
    {
        get
        {
            // While overridden, the display shows the local-source label and ignores the loaded
            // unit name.
            if (this.IsOverridenLocally)
            {
                return Resources.LocalSettingSource;
            }

            return this.GetSourceName();
        }
    }

    public string Error
    {
        get
        {
            return this.error;
        }

        private set
        {
            this.SetProperty(value, ref this.error, nameof(this.Error));
        }
    }

    string IDataErrorInfo.this[string columnName]
    {
        get
        {
            // Only Value reports validation errors; every other column is valid.
            switch (columnName)
            {
                case nameof(this.Value):
                    {
                        return this.Error;
                    }
                default:
                    {
                        return null;
                    }
            }
        }
    }

    protected override void OnPropertyChanged(
        [CallerMemberName] string propertyName = null)
    {
        // Error is recomputed before the Value notification is raised, so its own change
        // notification is raised first.
        if (propertyName == nameof(this.Value))
        {
            this.Error = this.ComputeError();
        }

        base.OnPropertyChanged(propertyName);

        // Flag changes cascade to EffectiveSourceName and to the command's enabled state, which
        // both depend on the flag.
        if (propertyName == nameof(this.IsOverridenLocally))
        {
            this.OnPropertyChanged(nameof(this.EffectiveSourceName));
            this.removeLocalValueCommand.RaiseCanExecuteChanged();
        }
    }

    protected virtual string ComputeError()
    {
        // Formats the value with the invariant culture so the validator sees a stable form. For
        // example, 1.5 gives "1.5" even where the current culture would write "1,5". IFormattable
        // is tried first, then IConvertible, then plain ToString; a null value passes null.
        IFormattable formattableValue = this.Value as IFormattable;

        IConvertible convertibleValue = this.Value as IConvertible;

        string valueInInvariantFormatting =
            formattableValue?.ToString(format: null, formatProvider: CultureInfo.InvariantCulture)
            ?? convertibleValue?.ToString(CultureInfo.InvariantCulture)
            ?? this.Value?.ToString();

        string errorMessage;
        if (!this.GetValidator().Validate(
            valueInInvariantFormatting,
            out errorMessage))
        {
            return errorMessage;
        }

        return null;
    }

    protected virtual Task<OrgUnitSettingsCache.SettingResult<object>>
        GetValueResultAsync(OrgUnitSettingsCache source)
    {
        return source.GetResultAsync<object>(this.SettingCode);
    }

    protected virtual Task<object> GetOverriddenValueAsync(OrgUnitSettingsCache source)
    {
        return source.GetSettingFromSource<object>(this.SettingCode);
    }

    protected virtual void PersistValue(OrgUnitSettingsCache source)
    {
        source.WriteSetting(
            this.SettingCode,
            this.Value,
            null);
    }

    protected virtual bool HasChangedFromDefault()
    {
        object currentValue = this.Value;
        // Changes are detected with object.Equals, so a boxed 5 equals another boxed 5. If the
        // loaded value was 5 and not overridden, and the user sets 5 again, the values match but
        // the flags differ (true vs false), so the method returns true and Commit persists 5 as a
        // local value.
        if (!object.Equals(currentValue, this.GetValueResult().Value))
        {
            return true;
        }

        return !object.Equals(this.IsOverridenLocally, this.GetValueResult().IsOverridden);
    }

    private void SetValue(object newValue)
    {
        this.SetProperty(newValue, ref this.value, nameof(this.Value));
    }

    private void OnRemovingLocalValue()
    {
        if (!this.IsOverridenLocally)
        {
            return;
        }

        // Uses SetValue rather than the Value setter, which would mark the setting as overridden
        // again, before clearing the flag.
        this.SetValue(this.GetLocalValue());
        this.IsOverridenLocally = false;
    }

    private bool CanRemoveLocalValue()
    {
        // The command is enabled only while overridden. OnPropertyChanged re-queries this whenever
        // the flag changes.
        bool returnValue;
        returnValue = this.IsOverridenLocally;

        return returnValue;
    }
}
