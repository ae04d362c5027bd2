/*
 * Holds a logger and a read-only list of names, both resolved from StringTable in the static
 * constructor. Several methods fetch objects from the shared store through cnx, passing the
 * manifest stream and a key string, and cast the result to a string or a string list. Sanitize
 * replaces control characters and truncates long text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

public static class HostIdentity
{
	private static readonly Logger log;

	private static readonly IReadOnlyList<string> knownNames;

	/// <summary>
	/// Runs once before first use of the type; an exception thrown here surfaces as a
	/// TypeInitializationException.
	/// </summary>
	static HostIdentity()
	{
		log = new Logger(StringTable.Resolve(1922821128));
		// The list holds 19 entries, and one id is resolved twice, so that entry occurs twice.
		knownNames = new List<string>
		{
			StringTable.Resolve(1922821224), StringTable.Resolve(1922821200), StringTable.Resolve(1922821304), StringTable.Resolve(1922821280), StringTable.Resolve(1922821256), StringTable.Resolve(1922821360),
			StringTable.Resolve(1922821336), StringTable.Resolve(1922821312), StringTable.Resolve(1922821928), StringTable.Resolve(1922821904), StringTable.Resolve(1922821904),
			StringTable.Resolve(1922822008), StringTable.Resolve(1922821984), StringTable.Resolve(1922821960), StringTable.Resolve(1922822064), StringTable.Resolve(1922822040),
			StringTable.Resolve(1922822016), StringTable.Resolve(1922822120), StringTable.Resolve(1922822096)
		}.AsReadOnly();
	}

	public static string ResolveFirstValue()
	{
		return (string)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "8L^1#R[]\\4", null);
	}

	private static string ResolveSecondValue()
	{
		return (string)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "rEl(cR[]\\4", null);
	}

	private static string ResolveThirdValue()
	{
		return (string)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "#J$@qR[]\\4", null);
	}

	private static string ResolveFourthValue()
	{
		return (string)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "!i;EXR[]\\4", null);
	}

	/// <summary>
	/// Characters below space become underscores, e.g. "a\tb" gives "a_b". Text longer than
	/// maxLength is cut to its first maxLength characters plus a resolved suffix.
	/// </summary>
	private static string Sanitize(string value, int maxLength)
	{
		// The check c < ' ' covers every character from 0 to 31; a null value throws
		// ArgumentNullException from Select.
		string text = new string(value.Select(c => c < ' ' ? '_' : c).ToArray());
		if (text.Length > maxLength)
		{
			// The result is longer than maxLength by the length of the resolved suffix, e.g.
			// maxLength 5 on "abcdefgh" gives "abcde" plus the suffix.
			text = text.Substring(0, maxLength) + StringTable.Resolve(1922821865);
		}

		return text;
	}

	private static IReadOnlyList<string> ResolveValues()
	{
		return (IReadOnlyList<string>)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "'DJ#fR[]\\4", null);
	}
}
