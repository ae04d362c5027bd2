using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallabex.Authentication;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;
using Gallabex.Communication.Shared;
using Gallabex.Storage;
using Microsoft.Identity.Client;
using Xunit;

public class WebTests : IDisposable
{
	private readonly BackendServer server;
	private readonly LocalSignIn signIn = new LocalSignIn();
	private readonly ApiClientFactory services;
	private readonly string storeDir = Path.Combine(Path.GetTempPath(), "webtests-" + Guid.NewGuid().ToString("N"));
	private long? installationId;

	public WebTests()
	{
		server = new BackendServer(SearchAndUpdateTests.FreePort());
		server.AddOrgUnit("clinic-a", "Clinic A");
		server.AddOrgUnit("clinic-b", "Clinic B");
		server.AddUser("ann", "Ann Lee", "clinic-a", "clinic-b");
		// As App2.CreateServiceLocator builds it, with the server's address for Description().
		services = new ApiClientFactory(server.BaseAddress, new AuthorizationHeaderSource(signIn, () => installationId, "Movement Lab [Test]", new Version(2, 5, 1, 7)));
	}

	public void Dispose()
	{
		server.Dispose();
		if (Directory.Exists(storeDir))
		{
			Directory.Delete(storeDir, true);
		}
	}

	/// <summary>
	/// Stands in for AuthenticationContext, whose AuthService cannot be built: it signs in through
	/// the sign-in library stand-in and hands out that token's header.
	/// </summary>
	internal sealed class LocalSignIn : IAuthenticationContext
	{
		private string header;

		public string UserLogin { get; private set; }

		public string UserDisplayName { get; set; }

		public async Task SignInAsync(string login)
		{
			PublicClientApplication.LocalUserName = login;
			var app = new PublicClientApplication("client", "authority", new TokenCache());
			AuthenticationResult result = await app.AcquireTokenAsync(new[] { "scope" }, null, UIBehavior.ForceLogin, null, null, "authority", null);
			header = result.CreateAuthorizationHeader();
			UserLogin = login;
		}

		public Task<string> GetAuthorizationHeaderAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.FromResult(header);
		}
	}

	/// <summary>
	/// As App2.CreateScanStorage makes it, in a folder it creates first.
	/// </summary>
	private IScansStorage NewStore()
	{
		Directory.CreateDirectory(storeDir);
		return new ScanStore(storeDir, signIn);
	}

	private ScanRepository NewRepository(out IScansStorage store)
	{
		store = NewStore();
		return new ScanRepository(store, services, signIn);
	}

	/// <summary>
	/// A scan uploaded to the server, with the local copy DownloadScan would make (the download
	/// itself cannot run: its media type is a hidden string).
	/// </summary>
	private async Task<ScanIdentity> UploadScanAsync(IScansStorage store, string person, int minute)
	{
		var scan = new ScanIdentity(new PersonIdentity(person), new DateTimeOffset(2024, 3, 5, 10, minute, 30, TimeSpan.FromHours(2)));
		await services.GetScanService().UploadScanData(new ScanData { ScanIdentity = scan, OwnerOrgUnit = new OrgUnitCode("clinic-a") }, CancellationToken.None);
		store.CreateScan(scan, new OrgUnitCode("clinic-a"), false);
		return scan;
	}

	private Task<ScanServerStatus> ServerStatusAsync(ScanIdentity scan, string orgUnit)
	{
		return services.GetReportService().GetScanServerStatusAsync(scan, new OrgUnitCode(orgUnit), CancellationToken.None);
	}

	[Fact]
	public async Task SigningInReadsTheRegisteredUserAndAnEndedAccessIsAnExpiredSession()
	{
		await signIn.SignInAsync("ann");

		UserInfo user = await services.GetUserService().GetCurrentUser(CancellationToken.None);

		Assert.Equal("ann", user.Login);
		Assert.Equal("Ann Lee", user.DisplayName);
		Assert.Equal("Clinic A", user.BelongsToOrgUnit.DisplayName);
		Assert.Equal(new[] { "clinic-a", "clinic-b" }, user.AccessibleOrgUnits.Select(unit => unit.Code.ToString()));
		server.EndAccess("ann");
		await Assert.ThrowsAsync<ExpiredSessionException>(() => services.GetUserService().GetCurrentUser(CancellationToken.None));
	}

	[Fact]
	public async Task TheRegisteredInstallationIdGoesWithEachLaterCall()
	{
		InstallationInfo registered = await services.GetInstallationService().RegisterInstallation(new InstallationInfo { Name = "Front desk", OrgUnit = new OrgUnitCode("clinic-b") }, CancellationToken.None);
		installationId = registered.Id;
		await signIn.SignInAsync("ann");
		await services.GetUserService().GetCurrentUser(CancellationToken.None);

		Assert.Equal(1L, registered.Id);
		Assert.Equal("Clinic B", registered.OrgUnitDisplayName);
		Assert.Equal(new[] { null, "1" }, server.Requests.Select(request => request.InstallationId));
		Assert.Equal("Movement-Lab--Test-/2.5.1", server.Requests.Last().UserAgent);
	}

	[Fact]
	public async Task MovingAScanMovesItOnTheServerAndTheLocalCopy()
	{
		await signIn.SignInAsync("ann");
		ScanRepository repository = NewRepository(out IScansStorage store);
		ScanIdentity scan = await UploadScanAsync(store, "someone@example.org", 15);

		Assert.True(await repository.SetScanOrgUnitAccess(scan, new OrgUnitCode("clinic-b"), false));

		Assert.Equal(new OrgUnitCode("clinic-b"), store.GetScanMetadata(scan).GetOrgUnitCode());
		Assert.Equal(ScanServerStatus.Moved, await ServerStatusAsync(scan, "clinic-a"));
		Assert.Equal(ScanServerStatus.NoRawData, (await repository.GetScanMetadataAsync(scan, CancellationToken.None)).Item2);
	}

	[Fact]
	public async Task RenamingThePersonRenamesTheScanOnTheServerAndTheLocalCopy()
	{
		await signIn.SignInAsync("ann");
		ScanRepository repository = NewRepository(out IScansStorage store);
		ScanIdentity scan = await UploadScanAsync(store, "someone@example.org", 15);
		var renamed = new ScanIdentity(new PersonIdentity("other@example.org"), scan.CapturedAt);

		Assert.True(await repository.RenamePersonInLibraryAsync(scan, renamed.PersonIdentity, false));

		Assert.Null(store.GetScanMetadata(scan));
		Assert.NotNull(store.GetScanMetadata(renamed));
		Assert.Equal(ScanServerStatus.Renamed, await ServerStatusAsync(scan, "clinic-a"));
		Assert.Equal(ScanServerStatus.NoRawData, await ServerStatusAsync(renamed, "clinic-a"));
	}

	[Fact]
	public async Task DeletingForAllScansOfThePersonDeletesThemOnTheServerAndLocally()
	{
		await signIn.SignInAsync("ann");
		ScanRepository repository = NewRepository(out IScansStorage store);
		ScanIdentity first = await UploadScanAsync(store, "someone@example.org", 15);
		ScanIdentity second = await UploadScanAsync(store, "someone@example.org", 40);
		ScanIdentity otherPerson = await UploadScanAsync(store, "other@example.org", 15);

		Assert.True(await repository.SetScanArchived(first, true));

		Assert.Null(store.GetScanMetadata(first));
		Assert.Null(store.GetScanMetadata(second));
		Assert.NotNull(store.GetScanMetadata(otherPerson));
		Assert.Equal(ScanServerStatus.Deleted, await ServerStatusAsync(second, "clinic-a"));
		Assert.False(await repository.SetScanArchived(first, false));
	}

	[Fact]
	public async Task ListingDropsLocalCopiesTheServerDeletedAndKeepsThoseItNeverHad()
	{
		await signIn.SignInAsync("ann");
		ScanRepository repository = NewRepository(out IScansStorage store);
		ScanIdentity deleted = await UploadScanAsync(store, "someone@example.org", 15);
		var localOnly = new ScanIdentity(deleted.PersonIdentity, deleted.CapturedAt.AddMinutes(30));
		store.CreateScan(localOnly, new OrgUnitCode("clinic-a"), true);
		await services.GetReportService().SetScanArchivedAsync(deleted, false, CancellationToken.None);

		ScanDescriptor[] listed = await repository.GetScanList(deleted.PersonIdentity, OrgUnitCodeFilter.All);

		Assert.Equal(new[] { localOnly }, listed.Select(descriptor => descriptor.ScanIdentity));
		Assert.Null(store.GetScanMetadata(deleted));
	}

	[Fact]
	public async Task OrgUnitSettingsAreReadAndABinarySettingIsWrittenAndReadBack()
	{
		await signIn.SignInAsync("ann");
		server.PutSetting("clinic-a", "MfaMode", "Optional", true);
		ISettingsClient client = services.GetOrgService();
		byte[] logo = { 0x89, 0x50, 0x4e, 0x47, 7 };

		OrgUnitSettingValue value = (await client.GetOrgUnitSettings("clinic-a")).Single();
		string stored = await client.UploadSetting("clinic-a", SettingCode.SummaryReportLogo, new MemoryStream(logo));

		Assert.Equal(SettingCode.MfaMode, value.Setting);
		Assert.Equal("Optional", value.ValueAsCanonicalString);
		Assert.True(value.CanBeOverriden);
		Assert.Equal("application/octet-stream", stored);
		Assert.Equal(logo, await client.DownloadSetting("clinic-a", SettingCode.SummaryReportLogo));
		Assert.True((await client.GetOrgUnitSettings("clinic-a")).Single(setting => setting.Setting == SettingCode.SummaryReportLogo).HasBinaryData);
	}

	[Fact]
	public async Task AReportIsSentByEmailForAKnownScanOnly()
	{
		await signIn.SignInAsync("ann");
		ScanRepository repository = NewRepository(out IScansStorage store);
		ScanIdentity scan = await UploadScanAsync(store, "someone@example.org", 15);
		byte[] pdf = { 0x25, 0x50, 0x44, 0x46 };

		Assert.True(await repository.SendReportByEmailAsync(scan, "doc@example.org", "Report", "See attached.", pdf, "report.pdf"));
		Assert.False(await repository.SendReportByEmailAsync(new ScanIdentity(scan.PersonIdentity, scan.CapturedAt.AddDays(1)), "doc@example.org", "Report", "See attached.", pdf, "report.pdf"));

		var email = server.Emails.Single();
		Assert.Equal("doc@example.org", (string)email["ToAddress"]);
		Assert.Equal("report.pdf", (string)email["ReportFileName"]);
		Assert.Equal(pdf, Convert.FromBase64String((string)email["ReportBody"]));
	}

	[Fact]
	public async Task AClientErrorAndACustomSurveyReachTheServer()
	{
		await services.GetInstallationService().ReportClientError(new ClientErrorInfo { UserLogin = "ann", OrgUnit = new OrgUnitCode("clinic-a"), ErrorMessage = "Sensor lost" }, CancellationToken.None);
		await signIn.SignInAsync("ann");
		ScanIdentity scan = await UploadScanAsync(NewStore(), "someone@example.org", 15);

		await services.GetScanService().SubmitCustomSurvey(scan, CustomSurveyKind.Madrs, new[] { new KeyValuePair<string, string>("Mood", "3") }, DateTimeOffset.Now, CancellationToken.None);

		Assert.Equal("Sensor lost", (string)server.ClientErrors.Single()["ErrorMessage"]);
		var survey = server.SurveysOf(scan.ToString(StringTable.Resolve(1922795172))).Single();
		Assert.Equal("Madrs", (string)survey["CustomSurveyKind"]);
		Assert.Equal("3", (string)survey["Answers"][0]["Value"]);
	}

	[Fact]
	public async Task AServerThatFailsGivesNoInstallerAndAServerException()
	{
		server.PutFile("setup.exe", new byte[] { 1 });
		server.FailWithStatus = 500;
		await signIn.SignInAsync("ann");

		var download = new FileDownloader(new Uri(server.BaseAddress + "setup.exe"));

		Assert.False(download.Download(null, CancellationToken.None));
		Assert.False(File.Exists(download.GetLocalPath()));
		await Assert.ThrowsAsync<ServerException>(() => services.GetUserService().GetCurrentUser(CancellationToken.None));
	}
}
