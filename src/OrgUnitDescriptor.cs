using System;
using System.Diagnostics.Contracts;
using Gallabex.BaseDataTypes;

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
