/*
 * Adapts an authentication context and a port-id callback to IProductInfo. GetLatestVersionAsync
 * hands back the context's authorization header, and GetProductSize returns whatever the callback
 * yields at call time. The product name and version text are computed once in the constructor and
 * returned unchanged afterwards.
 */
using Gallabex.Authentication;
using System;
using System.Threading;
using System.Threading.Tasks;

public sealed class AuthorizationHeaderSource : IProductInfo
{
	private readonly IAuthenticationContext authenticationContext;

	private readonly Func<long?> portIdProvider;

	private readonly string productNameText;

	private readonly string productVersionText;

	public AuthorizationHeaderSource(IAuthenticationContext context, Func<long?> getImsPortId, string productName, Version productVersion)
	{
		authenticationContext = context;
		portIdProvider = getImsPortId;
		// Spaces and square brackets each become a hyphen, e.g. "My App [x]" gives "My-App--x-".
		productNameText = productName.Replace(' ', '-').Replace('[', '-').Replace(']', '-');
		productVersionText = productVersion.ToString(3);
	}

	public Task<string> GetLatestVersionAsync(CancellationToken token = default(CancellationToken))
	{
		return authenticationContext.GetAuthorizationHeaderAsync(token);
	}

	public string ProductName => productNameText;

	public string GetProductVersion()
	{
		return productVersionText;
	}

	public long? GetProductSize()
	{
		// The callback runs on every call, so the result can change between calls and may be null.
		return portIdProvider();
	}
}
