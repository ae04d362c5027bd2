/*
 * Static helpers for file-system work: a UTF-8 encoding that writes no byte-order mark, a
 * file-name sanitizer, and lookups of an assembly's directory, optionally one level higher.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reflection;

internal static class PathHelper
{
	public static readonly System.Text.Encoding Utf8NoBom = new System.Text.UTF8Encoding(false);

	[Pure]
	public static string SanitizeFileName(string source, char replacement)
	{
		if (source == null) return null;

		var invalid = Path.GetInvalidFileNameChars();
		var target = new System.Text.StringBuilder(source.Length);

		foreach (var c in source) {
			// Each invalid character is replaced one for one, so the result has the same length as
			// the input.
			target.Append(!invalid.Contains(c) ? c : replacement);
		}

		return target.ToString();
	}

	public static string GetAssemblyDirectory(Assembly assembly, bool stepOut)
	{
		// With stepOut the directory name is taken twice from Location, giving the parent folder;
		// for a\b\x.dll that is a. Without it, CodeBase is turned into a local path and one level
		// is removed, giving a\b.
		var path = Path.GetDirectoryName(stepOut ? Path.GetDirectoryName(assembly.Location) : new Uri(assembly.CodeBase).LocalPath);

		return path;
	}

	public static string GetExecutingDirectory(bool stepOut)
	{
		return GetAssemblyDirectory(Assembly.GetExecutingAssembly(), stepOut);
	}

	public static string GetEntryDirectory(bool stepOut)
	{
		return GetAssemblyDirectory(Assembly.GetEntryAssembly(), stepOut);
	}
}
