/*
 * A string setting kept in a registry-backed store under its name, with optional trimming and
 * length limits applied on write. Reads ask the store for the value under the setting's name and
 * pass the default along. Writes trim when enabled, validate, then save. Refresh writes the
 * default through the same setter.
 */
using System;
using System.Diagnostics.CodeAnalysis;

public sealed class StringSetting : ValueBinding<string>
{
	private readonly string defaultValue;

	private int minLength;
	/// <summary>
	/// Starting at int.MaxValue leaves no practical upper limit until one is set.
	/// </summary>
	private int maxLength = int.MaxValue;
	private bool trimValues = true;

	public StringSetting(RegistrySettingsStore settings, string settingsFileKey, string defaultValue, string initialValue = null) : base(settings, settingsFileKey, initialValue)
	{
		this.defaultValue = defaultValue;
	}

	public override string Value
	{
		get
		{
			var store = GetResolver();

			var result = store.LoadValue(this.defaultValue, GetName());

			return result;
		}
		set
		{
			// Trimming runs before validation, so surrounding whitespace never counts toward the
			// length.
			if (GetTrimValues() && value != null) { value = value.Trim(); }

			// When the minimum length is above zero, null or empty input is rejected before the
			// range check; with a minimum of zero, null passes.
			if (GetMinLength() > 0 && string.IsNullOrEmpty(value)) { throw new ArgumentNullException(StringTable.Resolve(1922800717)); }
			// Example: with limits 3 to 10, "  ab " trims to "ab", length 2, and is rejected.
			if (value != null && (value.Length < GetMinLength() || value.Length > GetMaxLength()))
			{ throw new ArgumentOutOfRangeException(StringTable.Resolve(1922801611)); }

			GetResolver().SaveValue(value, GetName());
		}
	}

	/// <summary>
	/// Because this goes through the setter, a default that breaks the current limits throws.
	/// </summary>
	public override void Refresh() => this.Value = this.defaultValue;

	public int GetMinLength()
	{ return this.minLength; }

	public void SetMinLength(int value)
	{ this.minLength = value; }

	public int GetMaxLength()
	{ return this.maxLength; }

	public void SetMaxLength(int value)
	{ this.maxLength = value; }

	public bool GetTrimValues()
	{ return this.trimValues; }

	public void SetTrimValues(bool value)
	{ this.trimValues = value; }
}
