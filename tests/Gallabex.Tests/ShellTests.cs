using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Gallabex;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;
using Gallabex.Communication.Shared;
using Gallabex.PostureAssessment;
using Gallabex.Visualization;
using Xunit;
using LabResources = Gallabex.Lab.Properties.Resources;
using Record = Gallabex.CapturedData.Record;

public class ShellTests
{
	private static readonly ScanIdentity Scan = new ScanIdentity(PersonIdentity.FromEMailOrGlobalPid("someone@example.org"), new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.Zero));
	private static readonly OrgUnitCode Current = new OrgUnitCode("clinic-one");
	private static readonly OrgUnitCode Other = new OrgUnitCode("clinic-two");

	private readonly Server server = new Server();
	private readonly Ui ui = new Ui();
	private readonly IServiceProvider services;

	public ShellTests()
	{
		var map = new Dictionary<Type, object>
		{
			{ typeof(IScanServiceClient), server },
			{ typeof(IServiceLocator), server },
			{ typeof(IUserInteractionService), ui },
		};
		services = new Provider(map);
	}

	[Fact]
	public void ArchivingAllScansOfThePersonAsksTheServerAndSucceeds()
	{
		var dialog = new DeleteScanDialog(Scan, services);

		Assert.True(dialog.InitializeAsync().Result);
		Assert.True(dialog.IsForAllAccessibeScansOfPersonVisible);
		Assert.True(dialog.IsNoteAboutInaccessibleScansVisible);
		dialog.ForAllAccessibleScansOfPerson = true;

		Assert.True(dialog.RunLongActionSafely());
		Assert.Equal(new object[] { Scan, true }, server.Calls.Single(c => c.Name == "SetScanArchived").Args);
		Assert.Empty(ui.Errors);
	}

	[Fact]
	public void AScanTheServerCannotFindIsReportedAndTheDialogStaysOpen()
	{
		server.Accessible = 0;
		var dialog = new DeleteScanDialog(Scan, services);

		Assert.False(dialog.InitializeAsync().Result);
		Assert.False(dialog.IsInitialized);

		server.Accessible = 1;
		server.Answer = false;
		Assert.True(dialog.InitializeAsync().Result);
		Assert.False(dialog.RunLongActionSafely());
		Assert.Equal(new[] { LabResources.ScanNotFoundOnServer, LabResources.ScanNotFoundOnServer }, ui.Errors);
	}

	[Fact]
	public void MovingToATypedOrgUnitResolvesTheNameAndMovesTheScan()
	{
		var dialog = new MoveScanDialog(Scan, services, Current);

		Assert.True(dialog.InitializeAsync().Result);
		Assert.Equal(new[] { Current, Other, OrgUnitCode.Unknown }, dialog.OrgUnitsList.Select(u => u.Code).ToArray());
		Assert.Equal(Current, dialog.SelectedOrgUnitCode);
		Assert.False(dialog.IsValid);
		dialog.SelectedOrgUnitCode = OrgUnitCode.Unknown;
		Assert.True(dialog.IsCustomOrgUnitName);
		Assert.False(dialog.IsValid);
		dialog.CustomOrgUnitName = "Clinic Two";
		Assert.True(dialog.IsValid);

		server.Resolved = Other;
		Assert.True(dialog.RunLongActionSafely());
		Assert.Equal("Clinic Two", server.Calls.Single(c => c.Name == "GetOrgUnitCode").Args[0]);
		Assert.Equal(new object[] { Scan, Other, false }, server.Calls.Single(c => c.Name == "SetScanOrgUnitAccess").Args);
		Assert.Equal(Other, dialog.NewOrgUnitCode);
	}

	[Fact]
	public void ATypedOrgUnitThatIsAmbiguousUnknownOrTheCurrentOneMovesNothing()
	{
		var dialog = new MoveScanDialog(Scan, services, Current);
		Assert.True(dialog.InitializeAsync().Result);
		dialog.SelectedOrgUnitCode = OrgUnitCode.Unknown;
		dialog.CustomOrgUnitName = "Somewhere";

		foreach (OrgUnitCode answer in new[] { null, OrgUnitCode.Unknown, Current })
		{
			server.Resolved = answer;
			Assert.False(dialog.RunLongActionSafely());
		}

		Assert.Equal(new[]
		{
			string.Format(LabResources.AmbiguousOrgUnit, "Somewhere"),
			string.Format(LabResources.UnknownOrgUnitName, "Somewhere"),
			LabResources.NewOrgUnitIsTheSameAsOldOne,
		}, ui.Errors);
		Assert.DoesNotContain(server.Calls, c => c.Name == "SetScanOrgUnitAccess");
	}

	[Fact]
	public void RenamingThePersonSendsTheNewIdentityOnlyForAValidDifferentOne()
	{
		var dialog = new RenamePersonDialog(Scan, services);
		Assert.True(dialog.InitializeAsync().Result);

		Assert.False(dialog.IsValid);
		dialog.PersonEmailOrPid = "no spaces allowed";
		Assert.Null(dialog.NewPersonIdentity);
		Assert.False(dialog.IsValid);
		dialog.PersonEmailOrPid = "other@example.org";
		Assert.True(dialog.IsValid);

		Assert.True(dialog.RunLongActionSafely());
		Assert.Equal(new object[] { Scan, PersonIdentity.FromEMailOrGlobalPid("other@example.org"), false }, server.Calls.Single(c => c.Name == "RenamePersonInLibraryAsync").Args);
	}

	/// <summary>
	/// SettingsEditorViewModel itself cannot load under Mono (its editor factory names ImageSettingItem,
	/// whose ImageSource field needs PresentationCore), so this goes through one of its editors.
	/// </summary>
	[Fact]
	public void ASettingEditorRefusesAnInvalidValueAndCommitsAValidOneAsALocalOverride()
	{
		string file = Path.GetTempFileName();
		try
		{
			var store = new SettingsStore(file);
			VisualizationSettings settings = Settings(store);
			var email = new App.Views.TextSettingItem(SettingDefinition.Find(SettingCode.AutomaticallySendReportToAddressAfterScan), true);
			email.LoadAsync(settings, null).Wait();
			Assert.Null(email.Error);
			Assert.False(email.IsOverridenLocally);

			email.Value = "not an address";
			Assert.NotNull(email.Error);

			email.Value = "reports@example.org";
			Assert.Null(email.Error);
			email.Commit(settings);

			var stored = Settings(store).GetResultAsync<object>(SettingCode.AutomaticallySendReportToAddressAfterScan).Result;
			Assert.True(stored.IsOverridden);
			Assert.Equal("reports@example.org", stored.Value);

			// The next time the editor opens it shows the override, and removing it clears the store.
			var again = new App.Views.TextSettingItem(SettingDefinition.Find(SettingCode.AutomaticallySendReportToAddressAfterScan), true);
			again.LoadAsync(Settings(store), null).Wait();
			Assert.True(again.IsOverridenLocally);
			Assert.Equal("reports@example.org", again.Value);
			again.RemoveLocalValueCommand.Execute(null);
			again.Commit(settings);
			Assert.False(Settings(store).GetResultAsync<object>(SettingCode.AutomaticallySendReportToAddressAfterScan).Result.IsOverridden);

			// The provider description takes up to five lines.
			var description = new App.Views.MultilineTextSettingItem(SettingDefinition.Find(SettingCode.SummaryReportProviderDescription), true);
			description.Value = "1\n2\n3\n4\n5";
			Assert.Null(description.Error);
			description.Value = "1\n2\n3\n4\n5\n6";
			Assert.NotNull(description.Error);
		}
		finally
		{
			File.Delete(file);
		}
	}

	/// <summary>
	/// AppServices itself cannot be built here (its UserStatusModel reads AuthService, whose type
	/// initializer parses a hidden address), nor its ScenePresenter (the scene's Initialize needs
	/// the WPF surface), and a scan file with frames neither writes nor reads (its depth tiles go
	/// through WPF's PNG codec). So the analysed scan is joined to a scene and a player as
	/// AppServices.SetScan and ShowScan join them, short of the WPF view.
	/// </summary>
	[Fact]
	public void AnAnalysedScansFirstExerciseWithFramesStepsThroughTheSceneShortOfTheWpfView()
	{
		Record record = SyntheticCapture.Full().Record;
		var factory = new ReportFactory(record, null, null);
		ExerciseRecord exercise = record.Exercises.FirstOrDefault(e => e.GetSetCount() > 0);
		var scene = new PostureViewScene();
		scene.LoadRecord(record);
		scene.LoadSession(exercise);
		AssessmentBundle bundle = factory.Bundle();
		PostureFrameSequence frames = PostureFrameSequence.Create(exercise, factory.Analysis().GetContext(), bundle.GetTrackedPoints(exercise.GetExerciseId()), bundle.GetOrderedResults(exercise.GetExerciseId()));

		using (var player = new PlaybackController(exercise, scene, Dispatcher.CurrentDispatcher, frames))
		{
			Assert.Equal(ExerciseId.StandStillFaceView, exercise.GetExerciseId());
			Assert.Equal(90, player.FrameCount);
			Assert.Same(exercise.GetSets()[0], scene.FrameToDisplay.GetItem());
			Assert.False(player.PreviousFrameCommand.CanExecute(null));

			player.NextFrameCommand.Execute(null);
			Assert.Same(exercise.GetSets()[1], scene.FrameToDisplay.GetItem());
			Assert.Same(player.CurrentFrameData, scene.FrameToDisplay);
			Assert.Equal(exercise.GetSets()[1].GetElapsed(), player.CurrentFrameTime);

			player.LastFrameCommand.Execute(null);
			Assert.Same(exercise.GetSets()[89], scene.FrameToDisplay.GetItem());
			Assert.False(player.NextFrameCommand.CanExecute(null));
		}
	}

	/// <summary>
	/// The settings as App2 builds them, over the stand-in server; the user as the sign-in loads it
	/// (AuthService itself cannot be built here) and handed to the settings as AppServices does.
	/// </summary>
	[Fact]
	public async Task AfterSignInTheFeedbacksSettingsLoadForTheUsersUnitAndAnUnknownUnitFallsBackToTheLocalStore()
	{
		string file = Path.GetTempFileName();
		using (var backend = new BackendServer(SearchAndUpdateTests.FreePort()))
		{
			backend.AddOrgUnit("clinic-a", "Clinic A");
			backend.AddUser("ann", "Ann Lee", "clinic-a");
			backend.PutSetting("clinic-a", "VisualizationFloorColor", "None", true);
			var signIn = new WebTests.LocalSignIn();
			var api = new ApiClientFactory(backend.BaseAddress, new AuthorizationHeaderSource(signIn, () => null, "Movement Lab", new Version(2, 5, 1, 7)));
			await signIn.SignInAsync("ann");
			UserInfo user = await api.GetUserService().GetCurrentUser(CancellationToken.None);
			var settings = new VisualizationSettings(new SettingsStore(file), api.GetOrgService);
			settings.SetKey(user.Login);
			settings.SetUserUnit(user.BelongsToOrgUnit.Code);

			VisualizationStyleSettings style = await settings.LoadVisualizationAsync();

			Assert.Equal(VisualizationColor.None, style.GetSecondaryColor());
			Assert.Equal(VisualizationColor.Blue, style.GetPrimaryColor());

			// The server answers nothing (404) for a unit it does not give the user.
			settings.WriteSetting(SettingCode.AutomaticallySendReportToAddressAfterScan, "reports@example.org", null);
			settings.SetScanUnit(new OrgUnitCode("clinic-x"));
			Assert.Equal("reports@example.org", await settings.GetValueAsync<object>(SettingCode.AutomaticallySendReportToAddressAfterScan));
		}
		File.Delete(file);
	}

	[Fact]
	public void TheCommandLineScanIdIsTheTextAfterItsPrefix()
	{
		Assert.Equal("abc123", CommandLineOptions.Parse(new[] { "-ScanId:abc123" }).GetOutput());
		Assert.Equal(string.Empty, CommandLineOptions.Parse(new[] { "-ScanId:" }).GetOutput());
	}

	private static VisualizationSettings Settings(SettingsStore store)
	{
		var settings = new VisualizationSettings(store, () => new SettingsServer());
		settings.SetInstallationUnit(Current);
		settings.SetUserUnit(Current);
		settings.SetScanUnit(Current);
		return settings;
	}

	private sealed class SettingsServer : ISettingsClient
	{
		public Task<OrgUnitSettingValue[]> GetOrgUnitSettings(string orgUnit) => Task.FromResult(new OrgUnitSettingValue[0]);
		public Task<byte[]> DownloadSetting(string orgUnit, SettingCode code) => throw new NotSupportedException();
		public Task<string> UploadSetting(string orgUnit, SettingCode code, Stream content) => throw new NotSupportedException();
	}

	internal sealed class Provider : IServiceProvider
	{
		private readonly Dictionary<Type, object> map;

		public Provider(Dictionary<Type, object> map)
		{
			this.map = map;
		}

		public object GetService(Type serviceType)
		{
			return map.TryGetValue(serviceType, out object service) ? service : null;
		}
	}

	private sealed class Ui : IUserInteractionService
	{
		public readonly List<string> Errors = new List<string>();

		public void ShowErrorMessage(string message, string title = null) => Errors.Add(message);

		public void DoLongUIAction(Func<Task> action, string message, bool canCancel) => action().GetAwaiter().GetResult();

		public string SelectFileToOpen(string title, string initialDirectory, string filter) => throw new NotSupportedException();
		public string SelectFileToSave(string title, string fileName, string initialDirectory, string filter) => throw new NotSupportedException();
		public void ShowMessage(string message, string title, bool isWarning) => throw new NotSupportedException();
		public IDisposable PushWaitCursor() => throw new NotSupportedException();
		public void DoLongBackgroundAction(Action action, string message, bool canCancel) => throw new NotSupportedException();
		public void PrintReport(IPageDocument document, bool userPageRangeEnabled, bool currentPageEnabled, int currentPage) => throw new NotSupportedException();
	}

	/// <summary>
	/// The scan service, the service locator and the user service in one, recording every call.
	/// </summary>
	private sealed class Server : IScanServiceClient, IServiceLocator, IUserService
	{
		public readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();
		public int Accessible = 3;
		public bool Answer = true;
		public OrgUnitCode Resolved;

		private Task<T> Call<T>(T result, object[] args, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
		{
			Calls.Add((name, args));
			return Task.FromResult(result);
		}

		public Task<ScansAccessibilityData> GetScanAccessibility(ScanIdentity scan) =>
			Call(new ScansAccessibilityData { AccessibleScanCount = Accessible, InaccessibleScanCount = 1 }, new object[] { scan });
		public Task<bool> SetScanArchived(ScanIdentity scan, bool archived) => Call(Answer, new object[] { scan, archived });
		public Task<bool> RenamePersonInLibraryAsync(ScanIdentity scan, PersonIdentity person, bool granted) => Call(Answer, new object[] { scan, person, granted });
		public Task<bool> SetScanOrgUnitAccess(ScanIdentity scan, OrgUnitCode orgUnit, bool granted) => Call(Answer, new object[] { scan, orgUnit, granted });
		public Task<OrgUnitCode> GetOrgUnitCode(string name) => Call(Resolved, new object[] { name });
		public Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken) => Call(new UserInfo
		{
			AccessibleOrgUnits = new[] { new OrgUnitInfo { Code = Current }, new OrgUnitInfo { Code = Other } },
		}, new object[0]);
		public IUserService GetUserService() => this;

		public Task<ScanDescriptor[]> GetScanList(PersonIdentity person, OrgUnitCodeFilter filter) => throw new NotSupportedException();
		public Task<bool> DownloadScan(ScanDescriptor scan, CancellationToken cancellationToken, Action<double> progress) => throw new NotSupportedException();
		public Task<Tuple<ScanRecord, ScanServerStatus>> GetScanMetadataAsync(ScanIdentity scan, CancellationToken cancellationToken) => throw new NotSupportedException();
		public Task<Stream> OpenScanStream(ScanIdentity scan) => throw new NotSupportedException();
		public Task<bool> UploadReport(ScanIdentity scan, ReportKind kind, int version, byte[] data) => throw new NotSupportedException();
		public Task<BinaryPayload> GetReport(ScanIdentity scan, ReportKind kind, int version) => throw new NotSupportedException();
		public Task<MadrsScores> GetMADRSDataAsync(ScanIdentity scan) => throw new NotSupportedException();
		public Task<bool> SendReportByEmailAsync(ScanIdentity scan, string recipient, string subject, string message, byte[] attachment, string fileName) => throw new NotSupportedException();
		public Task<string> GetScanNote(ScanIdentity scan) => throw new NotSupportedException();
		public Task<bool> SetExpiryDate(DateTime expiry, CancellationToken cancellationToken) => throw new NotSupportedException();
		public Task<bool> HasRight(OrgUnitCode orgUnit, UserRight right, CancellationToken cancellationToken) => throw new NotSupportedException();
		public IInstallationClient GetInstallationService() => throw new NotSupportedException();
		public ISettingsClient GetOrgService() => throw new NotSupportedException();
		public IScanRemoteApi GetScanService() => throw new NotSupportedException();
		public IScanApi GetReportService() => throw new NotSupportedException();
	}
}
