using Gallabex.Communication.Shared;

/// <summary>
/// Holds extension methods to <see cref="OrgUnitSettingValue"/> instances.
/// </summary>
static class SettingExtensions {
    public static SettingDefinition ToDescriptor(this OrgUnitSettingValue setting) {
        // A null setting yields a null descriptor, so ToConverter and GetValue also return null or
        // default.
        return setting == null ? null : SettingDefinition.Find(setting.Setting);
    }

    public static SettingRule ToConverter(this OrgUnitSettingValue setting) {
        var definition = ToDescriptor(setting);
        return definition?.GetValidator();
    }

    /// <summary>
    /// If <paramref name="setting"/> is of a recognized type, the stored value is parsed accordingly;
    /// an invalid stored value yields the setting's default value, an unknown setting the default of <typeparamref name="T"/>.
    /// </summary>
    public static T GetValue<T>(this OrgUnitSettingValue setting) {
        var definition = ToDescriptor(setting);

        if (definition == null) {
            return default(T);
        }

        // A stored string that fails validation falls back to the definition's default value, not
        // to default(T). The cast still throws if T does not match the definition's value type.
        if (!definition.GetValidator().Validate(setting.ValueAsCanonicalString, out _)) {
            return (T)definition.GetDefaultValue();
        }

        return (T)definition.GetValidator().ParseValue(setting.ValueAsCanonicalString);
    }

    public static void SetValue<T>(this OrgUnitSettingValue setting, T value) {
        var definition = ToDescriptor(setting);
        // A known setting is formatted by its validator. An unknown one stores value?.ToString(),
        // so a null value stores null.
        setting.ValueAsCanonicalString = definition != null ? definition.GetValidator().FormatValue(value) : value?.ToString();
    }
}
