/// <summary>
/// The font the reports write in unless a style names another.
/// </summary>
internal static class FontSettings
{
    public static readonly string DefaultFontName = StringTable.Resolve(1922764827);
}
