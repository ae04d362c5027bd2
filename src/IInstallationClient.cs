/// <summary>
/// Asynchronous client calls: one registers an installation and returns an InstallationInfo, the
/// other reports a client error, and both accept a cancellation token.
/// </summary>
public interface IInstallationClient
{
    System.Threading.Tasks.Task<Gallabex.Communication.Shared.InstallationInfo> RegisterInstallation(
        Gallabex.Communication.Shared.InstallationInfo installation,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task ReportClientError(
        Gallabex.Communication.Shared.ClientErrorInfo error,
        System.Threading.CancellationToken cancellationToken);
}
