/*
 * Asks for confirmation before removing a scan, and on confirmation archives it on the server
 * through the scan service client, either this scan alone or all accessible scans of its person.
 * The constructor builds the question text. The accessibility load builds the checkbox label from
 * the loaded scan count. The long action uses the base class's identity and checkbox flag.
 */
using System;
using System.Threading.Tasks;

using Gallabex.Lab.Properties;
using Gallabex.BaseDataTypes;
using System.Globalization;

internal sealed class DeleteScanDialog : ScanAccessibilityViewModel
{
	private string questionText;

	public DeleteScanDialog(ScanIdentity ScanToDelete, System.IServiceProvider ServiceProvider) : base(ScanToDelete, ServiceProvider)
	{
		Title = Resources.DeleteScanDialogTitle;
		QuestionText = string.Format(
			Resources.DeleteScanDialogText,
			ScanToDelete.PersonIdentity.FormatForTitle(false),
			ReportFormatting.ToFormattedDate(ScanToDelete.CapturedAt, CultureInfo.CurrentUICulture).Replace(' ', '\u00A0'));
	}

	public string QuestionText
	{
		get { return this.questionText; }
		set { this.SetProperty(value, ref questionText, StringTable.Resolve(1922769564)); }
	}

	protected async override Task LoadAccessibilityDataAsync()
	{
		await base.LoadAccessibilityDataAsync();

		this.ForAllAccessibleScansOfPersonCheckboxLabel = string.Format(
				Resources.DeleteAllScansOfPerson,
				Identity.PersonIdentity.FormatForTitle(false),
				AccessibilityData?.AccessibleScanCount);
	}

	protected async override Task RunLongActionAsync()
	{
		var archived = await ServiceProviderExtensions.ResolveRequiredService<IScanServiceClient>(Services)
			.SetScanArchived(Identity, ForAllAccessibleScansOfPerson);

		// A false result from the server becomes an exception carrying a localized not-found
		// message.
		if (!archived)
		{
			throw new ApplicationException(Resources.ScanNotFoundOnServer);
		}
	}
}
