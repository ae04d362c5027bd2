/*
 * View model for a dialog that moves a scan, or all of a person's accessible scans, to another org
 * unit. LoadAccessibilityDataAsync fills the list with the user's accessible org units plus one
 * custom-name entry and preselects the current unit. The setters raise change notifications for
 * the dependent IsCustomOrgUnitName and IsValid properties. RunLongActionAsync then works out the
 * target code, stores it in NewOrgUnitCode and asks the scan service to apply it. NewOrgUnitCode
 * is therefore only meaningful after a run.
 */
#nullable enable
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;
using Gallabex.Lab.Properties;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal sealed class MoveScanDialog : ScanAccessibilityViewModel
{
    /// <summary>
    /// The unit the scan belongs to now. It is fixed at construction and used to reject a move to
    /// that same unit.
    /// </summary>
    private readonly OrgUnitCode currentOrgUnitCode;
    private OrgUnitInfo[]? orgUnitsList;
    private OrgUnitCode selectedOrgUnitCode;
    private string? customOrgUnitName;

    public MoveScanDialog(ScanIdentity identity, IServiceProvider services, OrgUnitCode currentOrgUnitCode)
      : base(identity, services)
    {
      this.currentOrgUnitCode = currentOrgUnitCode;
      this.Title = Resources.MoveScanDialogTitle;
    }

    public OrgUnitInfo[]? OrgUnitsList
    {
      get => this.orgUnitsList;
      set => this.SetProperty<OrgUnitInfo[]?>(value, ref this.orgUnitsList, nameof (OrgUnitsList));
    }

    public OrgUnitCode SelectedOrgUnitCode
    {
      get => this.selectedOrgUnitCode;
      set
      {
        // SetProperty returns false when the value is unchanged, so the dependent notifications
        // fire only on a real change.
        if (!this.SetProperty<OrgUnitCode>(value, ref this.selectedOrgUnitCode, nameof (SelectedOrgUnitCode)))
          return;
        this.OnPropertyChanged("IsCustomOrgUnitName");
        this.OnPropertyChanged("IsValid");
      }
    }

    public string? CustomOrgUnitName
    {
      get => this.customOrgUnitName;
      set
      {
        if (!this.SetProperty<string?>(value, ref this.customOrgUnitName, nameof (CustomOrgUnitName)))
          return;
        this.OnPropertyChanged("IsValid");
      }
    }

    /// <summary>
    /// OrgUnitCode.Unknown marks the extra list entry added during loading, not a real unit.
    /// </summary>
    public bool IsCustomOrgUnitName => this.SelectedOrgUnitCode == OrgUnitCode.Unknown;

    public bool IsValid
    {
      get
      {
        // The choice is valid when a unit is selected and differs from the current one, and, for
        // the custom entry, when a non-blank name is typed. For example, the custom entry with the
        // name "  " gives false.
        return !(this.SelectedOrgUnitCode == (OrgUnitCode) null || this.SelectedOrgUnitCode == this.currentOrgUnitCode) && (!this.IsCustomOrgUnitName || !string.IsNullOrWhiteSpace(this.customOrgUnitName));
      }
    }

    /// <summary>
    /// Set by RunLongActionAsync before the server call, so it holds the target even if that call
    /// then fails.
    /// </summary>
    public OrgUnitCode? NewOrgUnitCode { get; private set; }

    protected override async Task LoadAccessibilityDataAsync()
    {
      await base.LoadAccessibilityDataAsync();
      this.ForAllAccessibleScansOfPersonCheckboxLabel = string.Format(Resources.MoveAllScansOfPerson, (object) this.Identity.PersonIdentity.FormatForTitle(false), (object) this.AccessibilityData?.AccessibleScanCount);
      UserInfo userInfo = await ServiceProviderExtensions.ResolveRequiredService<IServiceLocator>(this.Services).GetUserService().GetCurrentUser(CancellationToken.None);
      if (userInfo == null)
        throw new ApplicationException(Resources.InvalidDataFromServer);
      // Appends one entry with code Unknown so the user can type a unit name that is not in their
      // list.
      this.OrgUnitsList = userInfo.AccessibleOrgUnits.Concat<OrgUnitInfo>(new OrgUnitInfo[]
      {
        new OrgUnitInfo()
        {
          Code = OrgUnitCode.Unknown,
          DisplayName = Resources.CustomOrgUnitNameListItem
        }
      }).ToArray<OrgUnitInfo>();
      // Preselects the current unit when it is listed, which leaves IsValid false until another
      // unit is chosen.
      if (this.OrgUnitsList.Any<OrgUnitInfo>(new Func<OrgUnitInfo, bool>(this.IsCurrentOrgUnit)))
        this.SelectedOrgUnitCode = this.currentOrgUnitCode;
    }

    protected override async Task RunLongActionAsync()
    {
      if (!this.IsValid)
        throw new InvalidOperationException();
      IScanServiceClient client = ServiceProviderExtensions.ResolveRequiredService<IScanServiceClient>(this.Services);
      if (this.IsCustomOrgUnitName)
      {
        // The server resolves the typed name. Null means the name is ambiguous and Unknown means
        // it matches no unit. A match equal to the current unit is refused, as IsValid refuses a
        // listed one.
        OrgUnitCode orgUnitCode = await client.GetOrgUnitCode(this.CustomOrgUnitName);
        if (orgUnitCode == (OrgUnitCode) null)
          throw new ApplicationException(string.Format(Resources.AmbiguousOrgUnit, (object) this.CustomOrgUnitName));
        if (orgUnitCode == OrgUnitCode.Unknown)
          throw new ApplicationException(string.Format(Resources.UnknownOrgUnitName, (object) this.CustomOrgUnitName));
        if (orgUnitCode == this.currentOrgUnitCode)
          throw new ApplicationException(Resources.NewOrgUnitIsTheSameAsOldOne);
        this.NewOrgUnitCode = orgUnitCode;
      }
      else
        this.NewOrgUnitCode = this.SelectedOrgUnitCode;
      // A false result means the server did not find the scan. The flag chooses between this one
      // scan and all of the person's accessible scans.
      if (!await client.SetScanOrgUnitAccess(this.Identity, this.NewOrgUnitCode, this.ForAllAccessibleScansOfPerson))
        throw new ApplicationException(Resources.ScanNotFoundOnServer);
    }

    private bool IsCurrentOrgUnit(OrgUnitInfo orgUnit) => orgUnit.Code == this.currentOrgUnitCode;
}
