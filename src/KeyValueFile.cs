using System;
using System.Collections.Generic;
using System.IO;

internal static class KeyValueFile
{
	private static readonly char[] EqualTokens = { '=' };

	/// <summary>
	/// Reads all key=value pairs from the specified TextReader.
	/// Empty lines and lines starting with the global section marker are ignored.
	/// </summary>
	public static IDictionary<string, string> ReadKeyValues(TextReader reader)
	{
		var ret = new Dictionary<string, string>();
		string line;

		while ((line = reader.ReadLine()) != null)
		{
			string rline = line.Trim();
			if (rline.Length == 0)
				continue;
			if (rline.StartsWith(StringTable.Resolve(1922821688)))
				continue;

			// Splitting at most in two keeps any later '=' in the value, e.g. "a = b=c" gives key
			// "a" and value "b=c".
			string[] kvp = rline.Split(EqualTokens, 2);
			// A non-comment line without '=' aborts the whole read.
			if (kvp.Length == 1)
				throw new FormatException(StringTable.Resolve(1922791603));

			// Duplicate keys are allowed; the last one wins.
			ret[kvp[0].Trim()] = kvp[1].Trim();
		}

		return ret;
	}

	/// <summary>
	/// Writes key = value pairs into the Output writer.
	/// </summary>
	public static void WriteKeyValues(TextWriter output, IEnumerable<KeyValuePair<string, string>> keyValues)
	{
		foreach (KeyValuePair<string, string> kv in keyValues)
		{
			// Writes "key = value", which ReadKeyValues accepts because it trims both sides.
			output.Write(kv.Key);
			output.Write(' ');
			output.Write(EqualTokens);
			output.Write(' ');
			output.WriteLine(kv.Value);
		}
	}
}
