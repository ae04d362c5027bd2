using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using Gallabex.BaseDataTypes;

/// <summary>
/// Converts between OrgUnitCode and its string form.
/// </summary>
internal sealed class OrgUnitCodeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(string)) return true;
        return base.CanConvertFrom(context, sourceType);
    }
    /// <summary>
    /// Null gives null, and strings that pass IsValid become an OrgUnitCode. Every other value,
    /// including an invalid string, goes to the base converter, which throws NotSupportedException.
    /// </summary>
    public override Object? ConvertFrom(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, Object? value)
    {
        if (value == null) return null;
        string? s = value as string;
        if (OrgUnitCode.IsValid(s))
        {
          return new OrgUnitCode(s);
        }
        return base.ConvertFrom(context, culture, value);
    }
    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
    {
        if (destinationType == typeof(string)) return true;
        return base.CanConvertTo(context, destinationType);
    }
    /// <summary>
    /// Any value that is not an OrgUnitCode, including null, converts to a null string instead of
    /// throwing.
    /// </summary>
    public override Object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, Object? value, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            OrgUnitCode? code = value as OrgUnitCode;
            if (code != null) return code.ToString();
            return null;
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

}

/// <summary>
/// Organisational unit metadata: name, version, code and kind.
/// </summary>
public sealed class OrgUnitDescriptor : ICloneable
{
    #region Odkazy

    public string? Name { get; set; }

    /// <summary>
    /// Verze.
    /// </summary>
    private System.Version? version;

    /// <summary>
    /// Vrací identifikační číslo organizační jednotky nebo null, pokud je neurčené.
    /// </summary>
    /// <returns>Identifikační číslo organizační jednotky nebo null.</returns>
    public OrgUnitCode? GetOrgUnitCode() { return this.orgUnitCode; }

    /// <summary>
    /// Nastaví identifikaci organizační jednotky.
    /// </summary>
    /// <param name="code">Reference na instanci třídy OrgUnitCode.</param>
    public void SetOrgUnitCode(OrgUnitCode? code) { this.orgUnitCode = code; }

    /// <summary>
    /// Identifikace organizační jednotky.
    /// </summary>
    private OrgUnitCode? orgUnitCode;

    public OrgUnitKind? GetOrgUnitKind() => this.orgUnitKind;

    public void SetOrgUnitKind(OrgUnitKind? kind) {
      this.orgUnitKind = kind;
    }

    private OrgUnitKind? orgUnitKind;

    #endregion

    #region Inicializacni metody

    /// <summary>
    /// Vrací verzi.
    /// </summary>
    /// <returns>Verze.</returns>
    public System.Version? GetVersion() { return version; }

    /// <summary>
    /// Nastaví verzi.
    /// </summary>
    /// <param name="version">Verze.</param>
    public void SetVersion(System.Version? version) { this.version = version; }

    #endregion

    #region Metody

    /// <summary>
    /// Vytvoří kopii objektu celé třídy.
    /// </summary>
    /// <returns>Kopie objektu.</returns>
    [Pure]
    public OrgUnitDescriptor DeepCopy()
    {
        // The copy gets the same references as the source. Version and OrgUnitCode instances are
        // shared, not cloned.
        var copy = new OrgUnitDescriptor();
        this.CopyTo(copy);
        return copy;
    }

    /// <summary>
    /// Je implementace rozhraní ICloneable::Clone. Vytvoří kopii celého objektu.
    /// </summary>
    object ICloneable.Clone() { return DeepCopy(); }

    /// <summary>
    /// Overwrites all four fields of target, nulls included. target must be non-null.
    /// </summary>
    public void CopyTo(OrgUnitDescriptor target)
    {
        OrgUnitDescriptor that = target;
        that.Name = this.Name;
        that.SetVersion(this.GetVersion());
        that.SetOrgUnitCode(this.GetOrgUnitCode());
        that.SetOrgUnitKind(this.GetOrgUnitKind());
    }
    #endregion
}
