using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Gallabex.BaseDataTypes
{
	/// <summary>
	/// Wraps the org unit code filter as string value object.
	/// </summary>
	/// <remarks>
	/// Use <see cref="ANY_ORG_UNIT_PATTERN">*</see> to include all org units.
	/// Use <see cref="DEFAULT_SEPARATOR">|</see> to separate multiple org units,
	/// e.g. <c>iter_satz|iter_dvd2</c>
	/// </remarks>
	public sealed class OrgUnitCodeFilter : IEquatable<OrgUnitCodeFilter>
	{
		/// <summary>
		/// Use <c>|</c> to separate multiple org unit codes.
		/// </summary>
		public const string DEFAULT_SEPARATOR = "|";

		/// <summary>
		/// The separator always gets interpreted as <c>org unit separator</c>,
		/// regardless of the locale.
		/// </summary>
		public const string POSSIBLE_SEPARATORS = ",;|";

		/// <summary>
		/// Use <c>*</c> to match any org unit code. This is useful to specify that
		/// a user has access to all org units.
		/// </summary>
		public const string ANY_ORG_UNIT_PATTERN = "*";

		private readonly string[] items;

		/// <summary>
		/// Initializes a new instance of the <see cref="OrgUnitCodeFilter"/> class.
		/// </summary>
		/// <param name="value">The org unit code filter as string.</param>
		public OrgUnitCodeFilter(string value)
		{
			items = Split(value);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OrgUnitCodeFilter"/> class.
		/// </summary>
		/// <param name="orgUnitCodes">The org unit codes.</param>
		public OrgUnitCodeFilter(IEnumerable<string> orgUnitCodes)
		{
			// A null sequence gives an empty filter rather than an exception.
			items = orgUnitCodes is null ? new string[] { } : Normalize(orgUnitCodes);
		}

		/// <summary>
		/// Represents an empty (i.e. invalid) org unit code filter.
		/// </summary>
		public static readonly OrgUnitCodeFilter Empty = new OrgUnitCodeFilter(string.Empty);
		/// <summary>
		/// Represents all possible org units.
		/// </summary>
		public static readonly OrgUnitCodeFilter All = new OrgUnitCodeFilter(ANY_ORG_UNIT_PATTERN);

		/// <summary>Returns <c>true</c> if the pattern could be parsed, otherwise <c>false</c></summary>
		[Pure]
		public static bool IsValid(string orgUnitCodeFilterAsString, bool allowEmpty = true)
		{
			string[] orgUnitCodes = Split(orgUnitCodeFilterAsString);
			// With no codes, the caller's allowEmpty flag decides.
			if (orgUnitCodes.Length == 0)
				return allowEmpty;

			// "*" counts as the wildcard only when it is the sole entry, so "*|a" goes to the
			// per-code check.
			if (orgUnitCodes.Length == 1 && orgUnitCodes[0] == ANY_ORG_UNIT_PATTERN)
				return true;

			return orgUnitCodes.All(a => OrgUnitCode.IsValid(a));
		}

		private static string[] Split(string orgUnitCodeFilterAsString)
		{
			if (string.IsNullOrWhiteSpace(orgUnitCodeFilterAsString))
				return new string[] { };

			orgUnitCodeFilterAsString = orgUnitCodeFilterAsString.Trim();
			// Each of ',', ';' and '|' splits, so "a;b,c" gives three codes. Empty pieces such as
			// in "a||b" are removed here, and whitespace-only pieces are removed in Normalize.
			string[] items = orgUnitCodeFilterAsString.Split(POSSIBLE_SEPARATORS.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			return Normalize(items);
		}

		private static string[] Normalize(IEnumerable<string> orgUnitCodes)
		{
			// Blank entries are dropped, the rest trimmed, and duplicates that differ only in case
			// collapse to the first spelling, e.g. " x ,X, y" gives x and y.
			string[] result = orgUnitCodes.Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a.Trim()).Distinct(StringComparer.InvariantCultureIgnoreCase).ToArray();
			// Sorting gives one canonical order, which Equals and ToString rely on.
			Array.Sort(result, StringComparer.InvariantCultureIgnoreCase);
			return result;
		}

		/// <summary>
		/// Gets a value indicating whether this filter has multiple (filtered) org unit entries
		/// or targets any org unit (<c>*</c>).
		/// </summary>
		public bool IsMultiple => items.Length > 1 || IsAny;
		/// <summary>
		/// Gets a value indicating whether this filter has no entries.
		/// </summary>
		public bool IsEmpty => items.Length == 0;
		/// <summary>
		/// Returns <c>true</c> if this filter targets any org unit (<c>*</c>), otherwise <c>false</c>.
		/// </summary>
		public bool IsAny => items.Length == 1 && items[0] == ANY_ORG_UNIT_PATTERN;

		/// <summary>
		/// Returns <c>false</c> if the org unit code is missing or the filter is empty, <c>true</c> if the filter
		/// targets any org unit or one of the entries matches the specified org unit code, otherwise <c>false</c>.
		/// </summary>
		/// <param name="orgUnitCode">The org unit code.</param>
		[Pure]
		public bool Test(OrgUnitCode orgUnitCode)
		{
			// A null code or an empty filter never matches.
			if (orgUnitCode == null || IsEmpty)
				return false;

			if (IsAny)
				return true;

			return items.Any(a => orgUnitCode.Equals(a));
		}

		/// <summary>
		/// Returns <c>true</c> if this instance includes all entries of the <paramref name="other"/> filter.
		/// </summary>
		/// <param name="other">The other org unit filter.</param>
		[Pure]
		public bool Includes(OrgUnitCodeFilter other)
		{
			// A null filter is treated as empty, so every filter includes it.
			other = other ?? Empty;

			if (Equals(other))
				return true;

			// A wildcard includes everything, and an empty filter is included by any filter, even
			// an empty one.
			if (IsAny || other.IsEmpty)
				return true;

			// Past the checks above, a wildcard is included only by a wildcard, and an empty
			// filter includes nothing that has entries.
			if (other.IsAny || IsEmpty) // we checked other.IsEmpty before
				return false;

			return other.items.All(oi => items.Contains(oi, StringComparer.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Gets the entries.
		/// </summary>
		public IEnumerable<OrgUnitCode> Entries => items.Select(a => new OrgUnitCode(a));

		#region IEquatable
		/// <summary>
		/// Specifies whether this <see cref="OrgUnitCodeFilter"/> is equal to another instance.
		/// The comparison of the entries is case insensitive.
		/// </summary>
		/// <param name="other">Another <see cref="OrgUnitCodeFilter"/>.</param>
		/// <returns><c>true</c> if both instances are equal, otherwise <c>false</c>.</returns>
		public bool Equals(OrgUnitCodeFilter other)
		{
			if (other is null)
				return false;

			// A sequence compare works as a set compare here because both arrays were deduplicated
			// and sorted with the same comparer, e.g. "B|a" and "A,b" are equal.
			return items.SequenceEqual(other.items, StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Specifies whether this <see cref="OrgUnitCodeFilter"/> is equal to another object.
		/// </summary>
		/// <param name="obj">Another <see cref="object"/>.</param>
		/// <returns><c>true</c> if the object is a <see cref="OrgUnitCodeFilter"/> instance with the same value, otherwise <c>false</c>.</returns>
		/// <remarks>See <see cref="Equals(OrgUnitCodeFilter)"/> for details about the comparison.</remarks>
		public override bool Equals(object obj)
		{
			return Equals(obj as OrgUnitCodeFilter);
		}

		/// <summary>
		/// Serves as hash function for this <see cref="OrgUnitCodeFilter"/>. Is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for the <see cref="OrgUnitCodeFilter"/>.</returns>
		/// <remarks>The comparison of the entries is case insensitive.</remarks>
		public override int GetHashCode()
		{
			// Summing makes the hash independent of entry order, and unchecked lets the sum wrap
			// on overflow. Upper-casing gives codes that differ only in case the same hash, to
			// match the case-insensitive Equals.
			return items.Select(a => a.ToUpperInvariant().GetHashCode()).Aggregate(0, (sum, hash) => unchecked(sum + hash));
		}

		/// <summary>
		/// Specifies whether a <see cref="OrgUnitCodeFilter"/> is equal to another <see cref="OrgUnitCodeFilter"/>.
		/// The comparison of the entries is case insensitive.
		/// </summary>
		/// <param name="left">The left value to compare.</param>
		/// <param name="right">The right value to compare.</param>
		/// <returns><c>true</c> if both values are equal, otherwise <c>false</c>.</returns>
		public static bool operator ==(OrgUnitCodeFilter left, OrgUnitCodeFilter right)
		{
			if (left is null)
				return right is null;

			return left.Equals(right);
		}

		/// <summary>
		/// Specifies whether a <see cref="OrgUnitCodeFilter"/> is not equal to another <see cref="OrgUnitCodeFilter"/>.
		/// The comparison of the entries is case insensitive.
		/// </summary>
		/// <param name="left">The left value to compare.</param>
		/// <param name="right">The right value to compare.</param>
		/// <returns><c>true</c> if both values are not equal, otherwise <c>false</c>.</returns>
		public static bool operator !=(OrgUnitCodeFilter left, OrgUnitCodeFilter right)
		{
			return !(left == right);
		}
		#endregion

		/// <summary>
		/// Creates a string representation of this object.
		/// </summary>
		/// <returns>A string representation of this object.</returns>
		public override string ToString()
		{
			string separator = DEFAULT_SEPARATOR;
			// Output always uses "|", whatever separators were parsed, so "b;a" prints as "a|b".
			return string.Join(separator, items);
		}

		/// <summary>
		/// Converts the specified string value to a <see cref="OrgUnitCodeFilter"/> instance.
		/// </summary>
		/// <param name="value">The string value.</param>
		public static explicit operator OrgUnitCodeFilter(string value)
		{
			// Unlike the constructor, which gives an empty filter, blank input converts to null
			// here.
			if (string.IsNullOrWhiteSpace(value))
				return null;

			return new OrgUnitCodeFilter(value);
		}

		/// <summary>
		/// Converts the <see cref="OrgUnitCodeFilter" /> to a string value.
		/// </summary>
		/// <param name="storageIdFilter">The org unit code filter.</param>
		public static implicit operator string(OrgUnitCodeFilter storageIdFilter)
		{
			// A null filter converts to null, while an empty filter converts to an empty string.
			if (storageIdFilter is null)
				return null;

			return storageIdFilter.ToString();
		}
	}
}
