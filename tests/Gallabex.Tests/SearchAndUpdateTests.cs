using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gallabex;
using Gallabex.BaseDataTypes;
using Microsoft.Win32;
using Xunit;
using LabResources = Gallabex.Lab.Properties.Resources;

/// <summary>
/// The scan search window's view model against the stand-in server, and the update check,
/// download and launch. AppCrashHandler is not tested: Mono cannot load the class, whose
/// Func&lt;Window&gt; field needs PresentationFramework. AutoUpdateHandler is a DependencyObject, and
/// the test project does not reference WindowsBase, so its steps are run here through the
/// UpdateChecker calls it makes. Scans the server lists cannot be read back (the client writes a
/// ScanIdentity with a hidden format name, so it goes out in the general form its parser refuses),
/// so the searches here find the local copies ScanRepository lists beside the server's. The
/// download cannot run: its first progress report goes through Dispatcher.BeginInvoke(Delegate,
/// DispatcherPriority), which Mono's WindowsBase does not implement (and the raw-data call asks for
/// a hidden media type, which is no valid Accept value).
/// </summary>
public class SearchAndUpdateTests : IDisposable
{
	private readonly BackendServer server = new BackendServer(FreePort());
	private readonly WebTests.LocalSignIn signIn = new WebTests.LocalSignIn();
	private readonly ApiClientFactory services;
	private readonly ScanStore store;
	private readonly string folder = Path.Combine(Path.GetTempPath(), "SearchAndUpdateTests-" + Guid.NewGuid().ToString("N"));

	public SearchAndUpdateTests()
	{
		Directory.CreateDirectory(folder);
		store = new ScanStore(folder);
		server.AddOrgUnit("clinic-a", "Clinic A");
		server.AddUser("ann", "Ann Lee", "clinic-a");
		// As App2.CreateServiceLocator builds it, with the server's address for Description().
		services = new ApiClientFactory(server.BaseAddress, new AuthorizationHeaderSource(signIn, () => null, "Movement Lab", new Version(2, 5, 1, 7)));
	}

	public void Dispose()
	{
		server.Dispose();
		Directory.Delete(folder, true);
	}

	internal static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	private static async Task Until(Func<bool> condition)
	{
		for (int i = 0; i < 500 && !condition(); i++)
		{
			await Task.Delay(20);
		}

		Assert.True(condition());
	}

	/// <summary>
	/// The search window's view model over ScanRepository, as the views resolve it.
	/// </summary>
	private ScanRecordBrowserViewModel NewBrowser(Ui ui)
	{
		var map = new Dictionary<Type, object>
		{
			{ typeof(IScanServiceClient), new ScanRepository(store, services, signIn) },
			{ typeof(IUserInteractionService), ui },
		};
		return new ScanRecordBrowserViewModel(new ShellTests.Provider(map), OrgUnitCodeFilter.All, scan => throw new NotSupportedException(), path => throw new NotSupportedException());
	}

	private ScanIdentity StoreScan(string person, int minute)
	{
		var scan = new ScanIdentity(new PersonIdentity(person), new DateTimeOffset(2024, 3, 5, 10, minute, 30, TimeSpan.FromHours(2)));
		store.CreateScan(scan, new OrgUnitCode("clinic-a"), true);
		return scan;
	}

	[Fact]
	public async Task SearchingListsThePersonsScansNewestFirstAndAnEmptyResultSaysSo()
	{
		await signIn.SignInAsync("ann");
		ScanIdentity older = StoreScan("someone@example.org", 15);
		ScanIdentity newer = StoreScan("someone@example.org", 40);
		StoreScan("other@example.org", 20);
		var ui = new Ui();
		ScanRecordBrowserViewModel browser = NewBrowser(ui);

		Assert.False(browser.FindRecordsCommand.CanExecute(null));
		browser.TesteeId = "someone@example.org";
		browser.FindRecordsCommand.Execute(null);
		await Until(() => !browser.IsFindingRecords);

		Assert.Equal(new[] { newer, older }, browser.FoundRecords.Select(record => record.GetScanIdentity()));
		Assert.Empty(ui.Messages);
		Assert.False(browser.AcceptSelectedCommand.CanExecute(null));
		browser.SelectedRecord = browser.FoundRecords.First();
		Assert.True(browser.AcceptSelectedCommand.CanExecute(null));

		browser.TesteeId = "nobody@example.org";
		browser.FindRecordsCommand.Execute(null);
		await Until(() => !browser.IsFindingRecords);

		Assert.Empty(browser.FoundRecords);
		Assert.Equal(new[] { LabResources.NoRecordsFound }, ui.Messages);
		Assert.Equal(0, ui.OpenCursors);

		// A server that cannot be reached is reported, and the search can be run again.
		server.Dispose();
		browser.FindRecordsCommand.Execute(null);
		await Until(() => !browser.IsFindingRecords);

		Assert.Equal(new[] { LabResources.ServerError }, ui.Errors);
		Assert.True(browser.FindRecordsCommand.CanExecute(null));
	}

	/// <summary>
	/// Runs the update steps in a program's AppDomain, since UpdateChecker reads the entry
	/// assembly's version. The installer served is that program, which Mono runs when it is
	/// launched.
	/// </summary>
	[Fact]
	public void AnUpdateFoundAtStartIsRememberedThenDownloadedAndLaunched()
	{
		ExportTests.RunAsProgram(folder, CheckDownloadAndLaunch);
	}

	private static void CheckDownloadAndLaunch()
	{
		string folder = (string)AppDomain.CurrentDomain.GetData("folder");
		string installer = "setup-" + Path.GetFileName(folder) + ".exe";
		using (var server = new BackendServer(FreePort()))
		{
			byte[] program = File.ReadAllBytes(Path.Combine(folder, "Program.exe"));
			server.PutFile("version.txt", Encoding.ASCII.GetBytes("2.1.0.0"));
			server.PutFile(installer, program);
			try
			{
				// AutoUpdateHandler.OnAppStarted runs CheckIfDue on a worker thread.
				UpdateChecker checker = NewChecker(server, folder, installer);
				Assert.True(checker.CheckIfDue());
				Assert.True(checker.IsLatestNewer());
				Assert.True(checker.HasLatestChanged());
				Assert.Equal(new Version(2, 1, 0, 0), checker.GetLatestVersion());

				// The next start within a day asks nothing but knows the update.
				server.FailWithStatus = 500;
				UpdateChecker nextStart = NewChecker(server, folder, installer);
				Assert.False(nextStart.CheckIfDue());
				Assert.True(nextStart.IsLatestNewer());
				Assert.False(nextStart.HasLatestChanged());

				// AutoUpdateHandler.DownloadNewVersion, once the user has confirmed.
				server.FailWithStatus = null;
				var progress = new List<double>();
				Assert.True(nextStart.LaunchDownload(new SyncProgress(progress), CancellationToken.None));
				Assert.Equal(1.0, progress.Last());
				// The launched installer stays in its own temporary folder.
				string saved = Directory.GetDirectories(Path.GetTempPath()).Select(dir => Path.Combine(dir, installer)).Single(File.Exists);
				Assert.Equal(program, File.ReadAllBytes(saved));
				Directory.Delete(Path.GetDirectoryName(saved), true);
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\Gallabex\Program\" + Path.GetFileName(folder), false);
			}
		}
	}

	[Fact]
	public void AFailedCheckIsRepeatedAtTheNextStartAndAMissingInstallerLaunchesNothing()
	{
		ExportTests.RunAsProgram(folder, FailCheckAndDownload);
	}

	private static void FailCheckAndDownload()
	{
		string folder = (string)AppDomain.CurrentDomain.GetData("folder");
		using (var server = new BackendServer(FreePort()))
		{
			try
			{
				server.FailWithStatus = 500;
				UpdateChecker checker = NewChecker(server, folder, "missing.exe");
				Assert.False(checker.CheckIfDue());
				Assert.False(checker.IsLatestNewer());

				server.FailWithStatus = null;
				server.PutFile("version.txt", Encoding.ASCII.GetBytes("0.0.0.0"));
				Assert.True(checker.CheckIfDue());
				Assert.False(checker.IsLatestNewer());

				Assert.False(checker.LaunchDownload(null, CancellationToken.None));
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\Gallabex\Program\" + Path.GetFileName(folder), false);
			}
		}
	}

	/// <summary>
	/// As App2.SetUpAutoUpdate makes an enabled checker; the registry prefix keeps each test's
	/// stored state apart.
	/// </summary>
	private static UpdateChecker NewChecker(BackendServer server, string folder, string installer)
	{
		var checker = new UpdateChecker();
		checker.SetRegistryKeyPrefix(Path.GetFileName(folder));
		checker.SetVersionUri(new Uri(server.BaseAddress + "version.txt"));
		checker.SetDownloadUri(new Uri(server.BaseAddress + installer));
		return checker;
	}

	private sealed class SyncProgress : IProgress<double>
	{
		private readonly List<double> values;

		public SyncProgress(List<double> values)
		{
			this.values = values;
		}

		public void Report(double value)
		{
			lock (values)
			{
				values.Add(value);
			}
		}
	}

	private sealed class Ui : IUserInteractionService
	{
		public readonly List<string> Messages = new List<string>();
		public readonly List<string> Errors = new List<string>();
		public int OpenCursors;

		public void ShowErrorMessage(string message, string title = null) => Errors.Add(message);
		public void ShowMessage(string message, string title, bool isWarning) => Messages.Add(message);

		public IDisposable PushWaitCursor()
		{
			Interlocked.Increment(ref OpenCursors);
			return new Cursor(this);
		}

		public string SelectFileToOpen(string title, string initialDirectory, string filter) => throw new NotSupportedException();
		public string SelectFileToSave(string title, string fileName, string initialDirectory, string filter) => throw new NotSupportedException();
		public void DoLongBackgroundAction(Action action, string message, bool canCancel) => throw new NotSupportedException();
		public void DoLongUIAction(Func<Task> action, string message, bool canCancel) => throw new NotSupportedException();
		public void PrintReport(IPageDocument document, bool userPageRangeEnabled, bool currentPageEnabled, int currentPage) => throw new NotSupportedException();

		private sealed class Cursor : IDisposable
		{
			private readonly Ui ui;

			public Cursor(Ui ui)
			{
				this.ui = ui;
			}

			public void Dispose() => Interlocked.Decrement(ref ui.OpenCursors);
		}
	}
}
