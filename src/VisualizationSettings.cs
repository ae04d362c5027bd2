using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;
using System;
using System.Windows.Threading;

/// <summary>
/// Stored visualization settings with a name, a description and a scan identity.
/// </summary>
internal sealed class VisualizationSettings : OrgUnitSettingsCache
{
    private string settingName;
    private string settingDescription;
    private string identity;

    public VisualizationSettings(SettingsStore store, Func<ISettingsClient> clientFactory)
        : base(store, clientFactory)
    {
    }

    /// <inheritdoc/>
    protected override void OnKeyChanged()
    {
        base.OnKeyChanged();

        // An empty key clears every cached value so nothing from a previous key survives.
        if (string.IsNullOrEmpty(GetKey()))
        {
            settingName = null;
            settingDescription = null;
            identity = null;            
            return;
        }

        // A failed read always leaves the field null instead of whatever the out parameter held.
        if (!GetStore().TryGetSetting<string>(GetKey(), StringTable.Resolve(1922769426), out settingName))
        {
            settingName = null;
        }

        if (!GetStore().TryGetSetting<string>(GetKey(), StringTable.Resolve(1922769533), out settingDescription))
        {
            settingDescription = null;
        }

        if (!GetStore().TryGetSetting<string>(GetKey(), StringTable.Resolve(1922769510), out identity))
        {
            identity = null;
        }   
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    public string GetSettingName()
    {
        return settingName;
    }

    /// <summary>
    /// Sets the name.
    /// </summary>
    public void SetSettingName(string value)
    {
        settingName = value;

        // The cached value always changes, but it is persisted only while a key is set.
        if (!string.IsNullOrEmpty(GetKey()))
        {
            GetStore().SetValue(GetKey(), StringTable.Resolve(1922769426), value);
        }
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    public string GetSettingDescription()
    {
        return settingDescription;
    }

    /// <summary>
    /// Sets the description.
    /// </summary>
    public void SetSettingDescription(string value)
    {
        settingDescription = value;

        if (!string.IsNullOrEmpty(GetKey()))
        {
            GetStore().SetValue(GetKey(), StringTable.Resolve(1922769533), value);
        }
    }

    /// <summary>
    /// Gets the identity code of the scan.
    /// </summary>
    public ScanIdentity GetIdentity()
    {
        // Parsing happens on every call; a missing or unparsable stored text gives null.
        if (ScanIdentity.TryParse(identity, out var parsed))
        { 
            return parsed;
        }
        else
        { 
            return null;
        }
    }

    /// <summary>
    /// Sets the identity code of the scan.
    /// </summary>
    public void SetIdentity(ScanIdentity value)
    {
        identity = value?.ToString(StringTable.Resolve(1922795172));

        if (!string.IsNullOrEmpty(GetKey()))
        {
            GetStore().SetValue(GetKey(), StringTable.Resolve(1922769510), identity);
        }
    }

    /// <summary>
    /// Obtains the visualization settings for 3D motion analysis.
    /// </summary>
    public async System.Threading.Tasks.Task<VisualizationStyleSettings> LoadVisualizationAsync()
    {
        var settings = new VisualizationStyleSettings();

        // The four reads run one after another, and with ConfigureAwait(false) the rest of the
        // method may continue off the calling thread.
        settings.SetPrimarySmoothing(await GetValueAsync<VisualizationSmoothing>(SettingCode.VisualizationSpatialSmoothing).ConfigureAwait(false));
        settings.SetSecondarySmoothing(await GetValueAsync<VisualizationSmoothing>(SettingCode.VisualizationTemporalAveraging).ConfigureAwait(false));
        settings.SetSecondaryColor(await GetValueAsync<VisualizationColor>(SettingCode.VisualizationFloorColor).ConfigureAwait(false));
        settings.SetPrimaryColor(await GetValueAsync<VisualizationColor>(SettingCode.VisualizationWallColor).ConfigureAwait(false));

        return settings;
    }
}
