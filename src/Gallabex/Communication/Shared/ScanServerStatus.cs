namespace Gallabex.Communication.Shared
{
    /// <summary>
    /// What the server holds of a scan the client has locally. Travels by name.
    /// </summary>
    public enum ScanServerStatus
    {
        Unknown,
        Ok,
        NoRawData,
        Deleted,
        Renamed,
        Moved,
    }
}
