using System.Globalization;

/// <summary>
/// Provides the culture and the localized name of a language and whether it is the active one.
/// </summary>
public sealed class LanguageContext : ObservableObject
{
  #region Props

  public bool IsActive { get => active;
    set => SetProperty(value, ref active, StringTable.Resolve(1922790326)); }

  public CultureInfo Culture { get => culture; }
  public Gallabex.BaseDataTypes.Language Language { get => language; }

  /// <summary>
  /// The resource is looked up in this language's own culture, so the name comes from that
  /// culture's resources.
  /// </summary>
  public string LanguageName { get => Gallabex.Properties.Resources.ResourceManager.GetString(StringTable.Resolve(1922762585), Culture); }

  #endregion

  #region Fields

  private bool active;
  private readonly CultureInfo culture;
  private readonly Gallabex.BaseDataTypes.Language language;

  #endregion

  #region Ctor.

  public LanguageContext(Gallabex.BaseDataTypes.Language language)
  {
    this.language = language;
    // The culture is worked out once here and never changes afterwards.
    culture = CultureExtensions.ToCultureInfo(language);
  }

  #endregion
}
