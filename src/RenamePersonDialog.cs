/*
 * Drives a dialog that renames the person attached to a scan. The text field starts with the
 * scan's current person identity, and the parsed new identity and the validity flag are recomputed
 * from that text on every read. Loading adds a checkbox label built from the accessibility data,
 * and the long-running action asks the scan service to perform the rename.
 */
using Gallabex.BaseDataTypes;
using System;
using System.Threading.Tasks;

internal sealed class RenamePersonDialog : ScanAccessibilityViewModel
{
    /// <summary>
    /// Raw text typed by the user, which may or may not parse as a person identity.
    /// </summary>
    private string personEmailOrPid;
    public RenamePersonDialog(ScanIdentity identity, IServiceProvider services) : base(identity, services)
    {
        Title = Gallabex.Lab.Properties.Resources.RenamePersonDialogTitle;
        PersonEmailOrPid = identity.PersonIdentity.ToString();
    }
    public string PersonEmailOrPid
    {
        get
        {
            RenamePersonDialog @this = this;
            string result = @this.personEmailOrPid;
            return result;
        }
        set
        {
            // When SetProperty reports a change, a second property notification is raised as well,
            // so bindings that depend on the text, such as validity, re-evaluate.
            if (this.SetProperty<string>(value, ref this.personEmailOrPid, StringTable.Resolve(1922770204)))
            {
                OnPropertyChanged(StringTable.Resolve(1922769628));
            }
        }
    }
    public PersonIdentity NewPersonIdentity
    {
        get
        {
            // Text that fails validation yields null rather than an exception, which IsValid
            // relies on.
            if (!PersonIdentity.IsValid(PersonEmailOrPid))
            {
                return null;
            }
            PersonIdentity result = PersonIdentity.FromEMailOrGlobalPid(PersonEmailOrPid);
            return result;
        }
    }
    public bool IsValid
    {
        get
        {
            PersonIdentity newPersonIdentity = this.NewPersonIdentity;
            // Requires both a parseable identity and one that differs, by the != operator, from
            // the scan's current person, so re-entering the current value keeps the dialog
            // invalid.
            return newPersonIdentity != null && newPersonIdentity != Identity.PersonIdentity;
        }
    }
    protected override async Task LoadAccessibilityDataAsync()
    {
        await base.LoadAccessibilityDataAsync();
        // If AccessibilityData is null, the count argument is null and string.Format renders it as
        // an empty string.
        ForAllAccessibleScansOfPersonCheckboxLabel = string.Format(Gallabex.Lab.Properties.Resources.RenameForAllScansOfPerson, new object[]
        {
            Identity.PersonIdentity.FormatForTitle(false),
            AccessibilityData?.AccessibleScanCount
        });
    }
    protected override async Task RunLongActionAsync()
    {
        // Guards against running the action while the input is unparseable or unchanged.
        if (!IsValid) throw new InvalidOperationException();
        // A false result from the service is reported as an ApplicationException carrying the
        // localized scan-not-found message.
        if (!await ServiceProviderExtensions.ResolveRequiredService<IScanServiceClient>(Services).RenamePersonInLibraryAsync(Identity, NewPersonIdentity, ForAllAccessibleScansOfPerson)) throw new ApplicationException(Gallabex.Lab.Properties.Resources.ScanNotFoundOnServer);
    }
}
