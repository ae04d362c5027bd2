namespace Gallabex {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using Gallabex.BaseDataTypes;
	using Gallabex.Utilities;

	/// <summary>
	/// provides support for the at runtime active UI (translation) language
	/// </summary>
	public class UILanguageManager {
		readonly CultureInfo systemCulture;
		readonly LanguageContext defaultLanguage;
		EventHandler? activeLanguageChanged;
		readonly LanguageContext[] languages;

		bool autoSaveSettings = true;
		/// <summary>
		/// if <c>true</c> the manager automatically saves the active language whenever it changes inside the registry to memorize the last active language after reboot of the application
		/// </summary>
		public bool AutoSaveSettings { get => autoSaveSettings; set => autoSaveSettings = value; }

		/// <summary>
		/// initializes a new instance of the <see cref="UILanguageManager"/> class
		/// </summary>
		public UILanguageManager() {
			systemCulture = CultureInfo.CurrentUICulture;
			this.languages = Enum.GetValues(typeof(Language)).Cast<Language>().Select(l => new LanguageContext(l)).ToArray();
			// Every language reports its IsActive changes here, which is what keeps exactly one
			// language active.
			AsyncEnumerableExtensions.ForEachPrevious(this.languages, language => language.PropertyChanged += OnLanguagePropertyChanged);
			// Stays null if no language maps to English.
			this.defaultLanguage = this.languages.FirstOrDefault(l => CultureExtensions.ToLanguage(l.Culture) == Language.English);
			ResetToSavedSettings();
		}

		/// <summary>
		/// Gets the active language.
		/// </summary>
		/// <value>
		/// The active language.
		/// </value>
		public LanguageContext ActiveLanguage => languages.First(l => l.IsActive);

		/// <summary>
		/// Occurs when the active language changes.
		/// </summary>
		public event EventHandler? ActiveLanguageChanged {
			add { activeLanguageChanged += value; }
			remove { activeLanguageChanged -= value; }
		}

		/// <summary>
		/// Gets the languages supported by the manager.
		/// </summary>
		/// <value>
		/// The languages supported by the manager.
		/// </value>
		public IReadOnlyList<LanguageContext> Languages => languages;

		/// <summary>
		/// Finds the language suiting a given culture.
		/// </summary>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public LanguageContext? FindLanguageByCulture(CultureInfo culture) => languages.FirstOrDefault(l => l.Culture.Name == culture.Name) ?? languages.FirstOrDefault(l => l.Culture.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName);

		/// <summary>
		/// Resets the active language to the last saved value (from the registry) or, if not applicable, to the default value.
		/// </summary>
		public void ResetToSavedSettings() {
			// The registry value comes first, then the system culture by exact name or two-letter
			// code (de-AT matches a de-DE entry when there is no de-AT entry), then English.
			LanguageContext? language = RestoreSavedLanguage() ?? FindLanguageByCulture(systemCulture) ?? defaultLanguage;
			var previousAutoSaveSetting = AutoSaveSettings;
			try {
				// Auto-save is off while restoring so the restored choice is not written back;
				// finally resets the flag even if activation throws.
				AutoSaveSettings = false;
				language.IsActive = true;
			} finally {
				AutoSaveSettings = previousAutoSaveSetting;
			}
		}

		void OnLanguagePropertyChanged(object? sender, PropertyChangedEventArgs e) {
			var language = (LanguageContext)sender;
			switch(e.PropertyName) {
				case nameof(LanguageContext.IsActive):
					if (language.IsActive) {
						// Only a language turning active acts here; the others are switched off,
						// and their changes to false fall through without saving or raising the
						// event.
						AsyncEnumerableExtensions.ForEachPrevious(AsyncEnumerableExtensions.ExceptItem(this.languages, language), l => l.IsActive = false);
						OnActiveLanguageChanged();
					}
					break;
			}
		}

		void OnActiveLanguageChanged() {
			if(AutoSaveSettings) {
				// The choice is stored before handlers are notified.
				SaveCurrentSettings();
			}
			ThreadPoolExtensions.RaiseEvent(activeLanguageChanged, this);
		}

		void SaveCurrentSettings() {
			RegistryHelper.StoreValueForCurrentUser(nameof(ActiveLanguage), ActiveLanguage.Culture.Name);
		}
		LanguageContext? RestoreSavedLanguage() {
			var name = RegistryHelper.RestoreStringValue(nameof(ActiveLanguage), null);
			// A missing or unknown stored name yields null, letting the caller fall back.
			var language = this.languages.FirstOrDefault(l => l.Culture.Name == name);
			return language;
		}
	}
}
