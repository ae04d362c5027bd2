namespace App.Views
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Windows;

	/// <summary>
	/// A <see cref="ResourceDictionary"/> with a settable <see cref="DictionarySource"/> that
	/// shares dictionaries already loaded from the same source.
	/// </summary>
	public sealed class SharedResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// Each thread keeps its own cache. A ThreadStatic field gets no per-thread initializer, so
		/// the dictionary is created lazily below.
		/// </summary>
		[ThreadStatic]
		static Dictionary<Uri, ResourceDictionary> cachedDictionaries;
		[ThreadStatic]
		static bool? isInDesignMode;
		Uri? m_SourceUri;

		static bool EvaluateIsInDesignMode() => isInDesignMode ??=
			(bool)DependencyPropertyDescriptor
				.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;

		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		/// <value>
		/// The source.
		/// </value>
		public Uri DictionarySource
		{
			get => EvaluateIsInDesignMode()
				? base.Source
				: m_SourceUri!;

			set
			{
				// In design mode the source loads directly, with no sharing, and the getter
				// returns base.Source.
				if (EvaluateIsInDesignMode())
				{
					base.Source = value;
					return;
				}

				try
				{
					// If this throws, only a warning is traced and m_SourceUri keeps its previous
					// value.
					m_SourceUri = new(value.OriginalString, value.IsAbsoluteUri
						? UriKind.Absolute : UriKind.Relative);
				}
				catch (Exception ex)
				{
					Trace.TraceWarning(ex.Message);
				}

				cachedDictionaries ??= new Dictionary<Uri, ResourceDictionary>();

				// The first dictionary for a URI loads it and becomes the cached one. Later ones
				// merge that instance instead of loading again.
				if (!cachedDictionaries.ContainsKey(value))
				{
					base.Source = value;
					cachedDictionaries.Add(value, this);
				}
				else
				{
					MergedDictionaries.Add(cachedDictionaries[value]);
				}
			}
		}
	}
}
