/// <summary>
/// Asynchronous settings client keyed by an org-unit string: it lists setting values, downloads one
/// setting by SettingCode as bytes, and uploads one from a stream, returning a string.
/// </summary>
public interface ISettingsClient
{
    System.Threading.Tasks.Task<Gallabex.Communication.Shared.OrgUnitSettingValue[]> GetOrgUnitSettings(
        System.String orgUnit);
    System.Threading.Tasks.Task<System.Byte[]> DownloadSetting(
        System.String orgUnit,
        Gallabex.BaseDataTypes.Settings.SettingCode code);
    System.Threading.Tasks.Task<System.String> UploadSetting(
        System.String orgUnit,
        Gallabex.BaseDataTypes.Settings.SettingCode code,
        System.IO.Stream content);
}
