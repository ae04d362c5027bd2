namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// Members named after the UserRight_* resource texts; no caller names one.
    /// </summary>
    public enum UserRight
    {
        Admin,
        Audit,
        Lab,
        Note,
        Scan,
    }
}
