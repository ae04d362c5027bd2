/*
 * Client for the user service. Each method builds a request on the shared BaseRoute with a path
 * segment and query parameters. It then hands the request to the base class's GetAsync, with the
 * result type, the caller's cancellation token and the shared logger.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;

internal sealed class UserServiceClient : ApiClientBase, IUserService
{
    /// <summary>
    /// Resolved once per type; the same table entry names the logger below.
    /// </summary>
    private static readonly string BaseRoute = ApiClientBase.RemoveTrailingSegment(StringTable.Resolve(1922797826));
    private static readonly Logger Log = new Logger(StringTable.Resolve(1922797826));

    public UserServiceClient(string baseAddress, Func<System.Net.Http.HttpMessageHandler> httpMessageHandlerFunc)
        : base(baseAddress, httpMessageHandlerFunc)
    {
    }

    public Task<bool> SetExpiryDate(DateTime expiryDate, CancellationToken cancellationToken)
    {
        RequestBuilder request = new RequestBuilder(BaseRoute, ApiClientBase.RemoveJsonExtension(StringTable.Resolve(1922797928)));
        // The DateTime is passed as is, and RequestBuilder decides how it is formatted.
        request.AddQueryParameter(StringTable.Resolve(1922797897), expiryDate);
        return this.GetAsync<bool>(request, cancellationToken, Log);
    }

    public Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken)
    {
        RequestBuilder request = new RequestBuilder(BaseRoute, StringTable.Resolve(1922804964));
        return this.GetAsync<UserInfo>(request, cancellationToken, Log);
    }

    public Task<bool> HasRight(OrgUnitCode orgUnit, UserRight right, CancellationToken cancellationToken)
    {
        RequestBuilder request = new RequestBuilder(BaseRoute, ApiClientBase.RemoveJsonExtension(StringTable.Resolve(1922798000)));
        // The org unit is added as its ToString text, while the right is passed as its value.
        request.AddQueryParameter(StringTable.Resolve(1922797977), orgUnit.ToString());
        request.AddQueryParameter(StringTable.Resolve(1922797963), right);
        return this.GetAsync<bool>(request, cancellationToken, Log);
    }
}
