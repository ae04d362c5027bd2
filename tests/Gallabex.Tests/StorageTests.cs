using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;
using Gallabex.Communication.Shared;
using Gallabex.Installation;
using Gallabex.Questionnaire;
using Gallabex.Utilities;
using Microsoft.Win32;
using Xunit;

public class StorageTests : IDisposable
{
	private static readonly OrgUnitCode Clinic = new OrgUnitCode("clinic-a");
	private static readonly OrgUnitCode OtherClinic = new OrgUnitCode("clinic-b");

	private readonly string folder = Path.Combine(Path.GetTempPath(), "StorageTests-" + Guid.NewGuid().ToString("N"));

	public StorageTests()
	{
		Directory.CreateDirectory(folder);
	}

	public void Dispose()
	{
		Directory.Delete(folder, true);
	}

	private static ScanIdentity Scan(string person)
	{
		return new ScanIdentity(PersonIdentity.FromEMailOrGlobalPid(person), new DateTimeOffset(2024, 3, 5, 10, 15, 30, TimeSpan.FromHours(2)));
	}

	[Fact]
	public async Task AScanIsSavedListedFoundRenamedMovedAndDeleted()
	{
		var store = new ScanStore(folder);
		ScanIdentity scan = Scan("anna@example.org");
		store.CreateScan(scan, Clinic, true);

		// The listed identity keeps the +02:00 capture offset, so it finds the record again.
		ScanIdentity listed = store.EnumerateAllScans().Single().GetScanIdentity();
		Assert.Equal(TimeSpan.FromHours(2), listed.CapturedAt.Offset);
		Assert.Equal(Clinic, store.GetScanMetadata(listed).GetOrgUnitCode());

		// The file key comes from a hidden body, null here: the store refuses the write and
		// removes the file it had started.
		await Assert.ThrowsAsync<IOException>(() => store.WriteScanRawDataAsync(scan, new MemoryStream(new byte[] { 1, 2, 3 })));
		Assert.Empty(Directory.GetDirectories(folder));
		Assert.False(await store.ReadScanRawDataAsync(scan, new MemoryStream()));

		PersonIdentity bert = PersonIdentity.FromEMailOrGlobalPid("bert@example.org");
		store.RenamePerson(scan, bert);
		var renamed = new ScanIdentity(bert, scan.CapturedAt);
		Assert.Null(store.GetScanMetadata(scan));
		Assert.Equal(renamed, store.EnumeratePersonScans(bert, OrgUnitCodeFilter.All).Single().GetScanIdentity());

		store.MoveScan(renamed, OtherClinic);
		Assert.Empty(store.EnumeratePersonScans(Clinic, bert));
		Assert.Single(store.EnumeratePersonScans(OtherClinic, bert));

		store.DeleteScan(renamed);
		Assert.Empty(store.EnumerateAllScans());
	}

	[Fact]
	public void RenamingOntoAStoredScanReplacesItAndRecreatingChecksTheUnit()
	{
		var store = new ScanStore(folder);
		ScanIdentity anna = Scan("anna@example.org"), bert = Scan("bert@example.org");
		store.CreateScan(anna, Clinic, true);
		store.CreateScan(bert, OtherClinic, false);

		store.RenamePerson(anna, bert.PersonIdentity);

		Assert.Equal(Clinic, store.GetScanMetadata(bert).GetOrgUnitCode());
		Assert.Single(store.EnumerateAllScans());
		store.CreateScan(bert, Clinic, false);
		Assert.Throws<InvalidOperationException>(() => store.CreateScan(bert, OtherClinic, false));
	}

	[Fact]
	public void SettingsAreStoredPerUserAndScopesSelectTheirSettings()
	{
		var store = new SettingsStore(Path.Combine(folder, SettingsStore.DatabaseFileName));
		store.SetValue("anna", "zoom", "1.5");
		store.SetValue("anna", "zoom", "2");
		store.SaveSetting(SettingCode.SummaryReportLogo, "logo.png", new byte[] { 7, 8 });

		Assert.True(store.TryGetSetting("anna", "zoom", out string zoom));
		Assert.Equal("2", zoom);
		Assert.False(store.TryGetSetting("bert", "zoom", out string _));
		Assert.False(store.TryGetSetting("anna", "zoom", out int _));
		Assert.True(store.TryLoadSetting(SettingCode.SummaryReportLogo, out string logo, out byte[] blob));
		Assert.Equal("logo.png", logo);
		Assert.Equal(new byte[] { 7, 8 }, blob);
		store.DeleteSetting(SettingCode.SummaryReportLogo);
		Assert.False(store.TryLoadSetting(SettingCode.SummaryReportLogo, out logo, out blob));

		// The settings editor offers the supported settings of the scopes asked for; Security is
		// not a supported scope.
		SettingScope[] scopes = { SettingScope.Visualization3D, SettingScope.Security };
		var offered = SettingDefinition.GetAll().Where(d => d.IsSupportedScope() && scopes.Contains(d.GetScope())).Select(d => d.GetCode());
		Assert.Equal(new[] { SettingCode.VisualizationSpatialSmoothing, SettingCode.VisualizationTemporalAveraging, SettingCode.VisualizationWallColor, SettingCode.VisualizationFloorColor }, offered.ToArray());
	}

	private sealed class ServerWithoutValues : ISettingsClient
	{
		public Task<OrgUnitSettingValue[]> GetOrgUnitSettings(string orgUnit) => Task.FromResult(new OrgUnitSettingValue[0]);

		public Task<byte[]> DownloadSetting(string orgUnit, SettingCode code) => throw new NotSupportedException();

		public Task<string> UploadSetting(string orgUnit, SettingCode code, Stream content) => throw new NotSupportedException();
	}

	private sealed class UnitSettings : OrgUnitSettingsCache
	{
		public UnitSettings(SettingsStore store) : base(store, () => new ServerWithoutValues())
		{
		}
	}

	[Fact]
	public async Task AnOrgUnitSettingWithoutServerValueComesFromTheLocalStore()
	{
		var settings = new UnitSettings(new SettingsStore(Path.Combine(folder, SettingsStore.DatabaseFileName)));
		settings.SetUserUnit(Clinic);
		Assert.Equal(VisualizationColor.Blue, await settings.GetValueAsync<VisualizationColor>(SettingCode.VisualizationWallColor));

		settings.WriteSetting(SettingCode.VisualizationWallColor, VisualizationColor.Gray, null);

		var result = await settings.GetResultAsync<VisualizationColor>(SettingCode.VisualizationWallColor);
		Assert.True(result.IsOverridden);
		Assert.Equal(VisualizationColor.Gray, result.Value);
		Assert.Equal(Clinic, result.Unit);

		// A stored name in another letter case names the same colour.
		settings.WriteSetting(SettingCode.VisualizationWallColor, "gray", null);
		Assert.Equal(VisualizationColor.Gray, (await settings.GetResultAsync<VisualizationColor>(SettingCode.VisualizationWallColor)).Value);
	}

	[Fact]
	public void PreferencesAreKeptInTheRegistryBelowTheApplicationKey()
	{
		string previousApp = RegistryHelper.AppName;
		string app = "StorageTests-" + Guid.NewGuid().ToString("N");
		RegistryHelper.AppName = app;
		try
		{
			var preferences = new RegistrySettingsStore("Display");
			Assert.True(preferences.SaveValue(true, "ShowFloor"));
			Assert.False(preferences.SaveValue(true, "ShowFloor"));
			preferences.SaveValue("wide", "Layout");

			var reread = new RegistrySettingsStore("Display", false);
			Assert.True(reread.LoadValue(false, "ShowFloor"));
			Assert.Equal("wide", reread.LoadValue(string.Empty, "Layout"));
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey($@"Software\Gallabex\{app}\User\Preferences\Display"))
			{
				Assert.NotNull(key.GetValue("Layout"));
			}
		}
		finally
		{
			RegistryHelper.AppName = previousApp;
			Registry.CurrentUser.DeleteSubKeyTree($@"Software\Gallabex\{app}", false);
		}
	}

	[Fact]
	public void TheLogRotatorContinuesAfterTheHighestNumberAndKeepsTheNewest()
	{
		// The rotator reads a file's number between the prefix and the two characters it writes
		// before ".tmp" from a hidden text; these files carry "00" there.
		foreach (int n in new[] { 3, 12, 7 })
		{
			File.WriteAllText(Path.Combine(folder, $"trace_{n}00.tmp"), "");
		}
		var rotator = new LogFileRotator(folder);
		rotator.SetFilePrefix("trace");
		rotator.SetRetainCount(2);

		using (FileStream next = rotator.CreateNextFile())
		{
			Assert.StartsWith("trace_13", Path.GetFileName(next.Name));
		}
		rotator.DeleteOldFiles();

		Assert.False(File.Exists(Path.Combine(folder, "trace_300.tmp")));
		Assert.True(File.Exists(Path.Combine(folder, "trace_700.tmp")));
		Assert.True(File.Exists(Path.Combine(folder, "trace_1200.tmp")));
	}

	[Fact]
	public void MadrsScoresReadBackAsWritten()
	{
		var scores = new MadrsScores();
		foreach (MadrsQuestion question in Enum.GetValues(typeof(MadrsQuestion)))
		{
			scores[question] = 2;
		}
		scores[MadrsQuestion.Sleep] = 6;
		Assert.Equal(22, scores.Total);
		scores[MadrsQuestion.Pessimism] = null;

		var text = new StringWriter();
		scores.WriteMadrsScores(text);
		var read = new MadrsScores();
		read.ReadScores(new StringReader(text.ToString()));

		Assert.Equal(6, read[MadrsQuestion.Sleep]);
		Assert.Null(read[MadrsQuestion.Pessimism]);
		Assert.Null(read.Total);
	}

	[Fact]
	public void TheDiscomfortChartReadsBackFromItsAreas()
	{
		var data = new GeneralQuestionnaireData { Age = 41 };
		data.DiscomfortAreas.Add(DiscomfortArea.LowerBack);
		data.DiscomfortAreas.Add(DiscomfortArea.LeftKnee);
		data.DiscomfortAreas.Add(DiscomfortArea.LowerBack);

		var text = new StringWriter();
		data.WriteGeneralData(text);
		var read = new GeneralQuestionnaireData();
		read.ReadGeneralData(new StringReader(text.ToString()));

		Assert.Equal(new[] { DiscomfortArea.LowerBack, DiscomfortArea.LeftKnee }, read.DiscomfortAreas.ToArray());
		Assert.False(read.IAmPainFree);
		Assert.Equal(41, read.Age);
	}
}
