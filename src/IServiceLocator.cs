/// <summary>
/// Hands out the user, installation, org settings, scan and report service clients.
/// </summary>
internal interface IServiceLocator
{
    IUserService GetUserService();
    IInstallationClient GetInstallationService();
    ISettingsClient GetOrgService();
    IScanRemoteApi GetScanService();
    IScanApi GetReportService();
}
