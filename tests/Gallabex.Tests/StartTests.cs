using System;
using System.IO;
using Gallabex.BaseDataTypes;
using Xunit;

/// <summary>
/// The start itself (App2, a System.Windows.Application) cannot load here: the tests have no
/// PresentationFramework, nor has Mono. What runs is the start's first step, the options it reads
/// from the command line and hands to AppServices, which opens the named file, or else the named
/// scan, once the user is signed in.
/// </summary>
public class StartTests
{
	private static readonly ScanIdentity Scan = new ScanIdentity(PersonIdentity.FromEMailOrGlobalPid("someone@example.org"), new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(2)));

	[Fact]
	public void TheCommandLineNamesTheScanToOpen()
	{
		string file = Path.GetTempFileName();

		CommandLineOptions options = CommandLineOptions.Parse(new[] { "-ScanIdentity", Scan.ToString("p"), file });

		Assert.Equal(Scan, options.GetIdentity());
		Assert.Equal(file, options.GetSource());
	}

	[Fact]
	public void ArgumentsThatNameNoScanOpenNothing()
	{
		string file = Path.GetTempFileName();
		string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		// The flag takes the next argument whatever it is, so the file is read as an identity and
		// is not opened; an identity that does not parse is dropped, and a last flag gets nothing.
		CommandLineOptions options = CommandLineOptions.Parse(new[] { "-ScanIdentity", file, missing, "-scanidentity", "someone@example.org", "-ScanIdentity" });

		Assert.Null(options.GetIdentity());
		Assert.Null(options.GetSource());
	}
}
