using Gallabex.BaseDataTypes;

internal static class CultureExtensions
{
    /// <summary>
    /// Creates an appropriate context-specific CultureInfo instance for this Language.
    /// </summary>
    public static System.Globalization.CultureInfo ToCultureInfo(this Language _this)
    {
        // Language values are used as Windows LCIDs; GetCultureInfo throws
        // CultureNotFoundException for an LCID it does not know.
        return System.Globalization.CultureInfo.GetCultureInfo((int) _this);
    }

    /// <summary>
    /// Converts the specified culture info object to an equivalent Language enumeration
    /// value if it has one.
    /// </summary>
    public static Language ToLanguage(this System.Globalization.CultureInfo _this)
    {
        return (Language) _this.LCID;
    }
}
