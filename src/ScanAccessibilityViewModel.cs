using System;
using System.Threading.Tasks;
using Gallabex;
using Gallabex.Communication.Shared;
using Gallabex.BaseDataTypes;

/// <summary>
/// Base for screens working on one person's scan. AccessibilityData is null until InitializeAsync
/// has loaded it, and until then both visibility properties read false.
/// </summary>
abstract class ScanAccessibilityViewModel: ObservableObject
{
	protected readonly ScanIdentity Identity;
	protected readonly IServiceProvider Services;

	protected ScansAccessibilityData AccessibilityData;

	protected ScanAccessibilityViewModel(ScanIdentity identity, IServiceProvider serviceProvider)
	{
		this.Identity = identity;
		this.Services = serviceProvider;
	}

	bool _initialized;
	public bool IsInitialized
	{
		get { return _initialized; }
		set { SetProperty(value, ref _initialized, nameof(IsInitialized)); }
	}

	string _title;
	public string Title
	{
		get { return _title; }
		set { SetProperty(value, ref _title, nameof(Title)); }
	}
    
	protected abstract Task RunLongActionAsync();

	public async Task<bool> InitializeAsync()
	{
		var uis = Services.ResolveService<IUserInteractionService>();
		try
		{
			await LoadAccessibilityDataAsync();
		}
		catch(Exception e)
		{
			ExceptionExtensions.ShowUserError(uis, e);
			return false;
		}
		// Reached only after a successful load, so any failure, including zero accessible scans,
		// leaves IsInitialized false.
		IsInitialized = true;
		return true;
	}

	/// <summary>
	/// Errors are shown to the user and reported as false rather than thrown to the caller.
	/// </summary>
	public bool RunLongActionSafely()
	{
		var uis = Services.ResolveRequiredService<IUserInteractionService>();
		try
		{
			uis.DoLongUIAction(RunLongActionAsync, null, false);
			return true;
		}
		catch(Exception e)
		{
			ExceptionExtensions.ShowUserError(uis, e);
			return false;
		}
	}

	bool _forAllAccessibleScansOfPerson;
	/// <summary>
	/// Set to true to apply some operation for all accessible scans of person.
	/// </summary>
	public bool ForAllAccessibleScansOfPerson
	{
		get { return _forAllAccessibleScansOfPerson; }
		set { SetProperty(value, ref _forAllAccessibleScansOfPerson, nameof(ForAllAccessibleScansOfPerson)); }
	}

	string _forAllAccessibleScansOfPersonCheckboxLabel;
	/// <summary>
	/// Set to the appropriate label for the check box to apply some operation for all accessible scans of person.
	/// </summary>
	public string ForAllAccessibleScansOfPersonCheckboxLabel
	{
		get { return _forAllAccessibleScansOfPersonCheckboxLabel; }
		set { SetProperty(value, ref _forAllAccessibleScansOfPersonCheckboxLabel, nameof(ForAllAccessibleScansOfPersonCheckboxLabel)); }
	}

	/// <summary>
	/// Indicates, whether a check box to apply some operation for all accessible scans of person is visible. If not, there is only the single scan.
	/// </summary>
    public bool IsForAllAccessibeScansOfPersonVisible { get { return AccessibilityData?.AccessibleScanCount > 1; } }

	protected virtual async Task LoadAccessibilityDataAsync()
	{
		AccessibilityData = await Services.ResolveRequiredService<IScanServiceClient>().GetScanAccessibility(Identity);

		// Both visibility properties are computed from AccessibilityData, which raises no change
		// of its own, so bindings are told here. The note shows only together with the check box,
		// i.e. with at least two accessible scans and one inaccessible.
		OnPropertyChanged(nameof(IsForAllAccessibeScansOfPersonVisible));
		OnPropertyChanged(nameof(IsNoteAboutInaccessibleScansVisible));

		NoteAboutInaccessibleScans = AccessibilityData?.InaccessibleScanCount > 0
			? string.Format(Gallabex.Lab.Properties.Resources.NoteAboutInaccessibleScans, AccessibilityData.InaccessibleScanCount)
			: string.Empty;

		// Thrown after the note is set; InitializeAsync catches it, shows this message and returns
		// false.
		if (AccessibilityData.AccessibleScanCount <= 0)
			throw new ApplicationException(Gallabex.Lab.Properties.Resources.ScanNotFoundOnServer);
	}

	string _noteAboutInaccessibleScans;
	/// <summary>
	/// Set to the note about inaccesible scans.
	/// </summary>
	public string NoteAboutInaccessibleScans
	{
		get { return _noteAboutInaccessibleScans; }
		set { SetProperty(value, ref _noteAboutInaccessibleScans, nameof(NoteAboutInaccessibleScans)); }
	}

	/// <summary>
	/// Indicates, whether a note about inaccesible scans is visible.
	/// </summary>
	public bool IsNoteAboutInaccessibleScansVisible { get { return IsForAllAccessibeScansOfPersonVisible ? AccessibilityData?.InaccessibleScanCount > 0 : false; } }
}
