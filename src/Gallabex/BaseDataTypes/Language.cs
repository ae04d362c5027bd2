namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// Each value is the Windows culture id (LCID) of the language, so a value converts to and from
    /// CultureInfo.LCID.
    /// </summary>
    public enum Language
    {
        English = 1033,
        German = 1031,
        Swedish = 1053
    }
}
