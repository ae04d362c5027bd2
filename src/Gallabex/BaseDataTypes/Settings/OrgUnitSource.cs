namespace Gallabex.BaseDataTypes.Settings
{
    /// <summary>
    /// Which organisational unit a setting is read from.
    /// </summary>
    public enum OrgUnitSource
    {
        Scan,
        User,
        Installation,
    }
}
