using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The backend clients, all on one base address. Every request they send carries the headers of
/// the AuthorizationHeaderSource, read anew for each request.
/// </summary>
internal sealed class ApiClientFactory : IServiceLocator
{
    private const string InstallationIdHeader = "Installation-Id";

    private readonly UserServiceClient userService;

    private readonly InstallationClient installationService;

    private readonly SettingsApiClient orgService;

    private readonly ApiUploader scanService;

    private readonly ScanApiClient reportService;

    public ApiClientFactory(string baseAddress, AuthorizationHeaderSource headerSource)
    {
        Func<HttpMessageHandler> handlerFactory = () => new HeaderHandler(headerSource);
        userService = new UserServiceClient(baseAddress, handlerFactory);
        installationService = new InstallationClient(baseAddress, handlerFactory);
        orgService = new SettingsApiClient(baseAddress, handlerFactory);
        scanService = new ApiUploader(baseAddress, handlerFactory);
        reportService = new ScanApiClient(baseAddress, handlerFactory);
    }

    public IUserService GetUserService()
    {
        return userService;
    }

    public IInstallationClient GetInstallationService()
    {
        return installationService;
    }

    public ISettingsClient GetOrgService()
    {
        return orgService;
    }

    public IScanRemoteApi GetScanService()
    {
        return scanService;
    }

    public IScanApi GetReportService()
    {
        return reportService;
    }

    /// <summary>
    /// Adds the signed-in user's authorization header, the product as User-Agent and the
    /// installation id. In IProductInfo, GetLatestVersionAsync gives the authorization header and
    /// GetProductSize the installation id; a null value sends no header.
    /// </summary>
    private sealed class HeaderHandler : DelegatingHandler
    {
        private readonly IProductInfo source;

        public HeaderHandler(IProductInfo source)
            : base(new HttpClientHandler())
        {
            this.source = source;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string authorization = await source.GetLatestVersionAsync(cancellationToken).ConfigureAwait(false);
            if (authorization != null)
            {
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            }

            request.Headers.UserAgent.Add(new ProductInfoHeaderValue(source.ProductName, source.GetProductVersion()));

            long? installationId = source.GetProductSize();
            if (installationId.HasValue)
            {
                request.Headers.Add(InstallationIdHeader, installationId.Value.ToString(CultureInfo.InvariantCulture));
            }

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
