namespace Gallabex.BaseDataTypes.Settings
{
    /// <summary>
    /// Values are implicit; adding a scope in between renumbers the later ones.
    /// </summary>
    public enum SettingScope
    {
        Security,
        Reporting,
        Visualization3D,
        QPostureScan,
        QMovementLab,
        LocalStorage,
    }
}
