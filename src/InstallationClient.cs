using System;
using System.Threading;
using System.Threading.Tasks;
using Gallabex.Communication.Shared;

/// <summary>
/// Methods for web services.
/// </summary>
internal sealed class InstallationClient : ApiClientBase, IInstallationClient
{
	/// <summary>
	/// Name of the controlling client (web service).
	/// </summary>
	private static readonly string clientName = ApiClientBase.RemoveTrailingSegment(StringTable.Resolve(1922797649));

	/// <summary>
	/// Activity logger.
	/// </summary>
	private static readonly Logger logger = new Logger(StringTable.Resolve(1922797649));

	public InstallationClient(string baseAddress, Func<System.Net.Http.HttpMessageHandler> httpMessageHandlerFunc)
		: base(baseAddress, httpMessageHandlerFunc)
	{
	}

	/// <summary>
	/// Sends the installation information to the web service.
	/// </summary>
	/// <param name="installInfo">The installation information to send.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	public Task<InstallationInfo> RegisterInstallation(InstallationInfo installInfo, CancellationToken cancellationToken)
	{
		// This method is not async, so a cancelled token throws straight to the caller instead of
		// returning a cancelled task.
		if (cancellationToken.IsCancellationRequested)
		{
			throw new OperationCanceledException();
		}

		RequestBuilder request = new RequestBuilder(clientName, StringTable.Resolve(1922797746));

		return this.PostAsync<InstallationInfo, InstallationInfo>(request, installInfo, cancellationToken, logger);
	}

	/// <summary>
	/// Sends an error message to the web service.
	/// </summary>
	/// <param name="errorInfo">The error information to send.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	public async Task ReportClientError(ClientErrorInfo errorInfo, CancellationToken cancellationToken)
	{
		// Checked outside the try block, so an already cancelled request is not logged as a failed
		// report.
		if (cancellationToken.IsCancellationRequested)
		{
			throw new OperationCanceledException();
		}

		try
		{
			RequestBuilder request = new RequestBuilder(clientName, StringTable.Resolve(1922798053));

			if (!await this.PostAsync<ClientErrorInfo, bool>(request, errorInfo, cancellationToken, logger).ConfigureAwait(false))
			{
				// A false reply is only logged; the caller still sees success.
				logger.Warning(StringTable.Resolve(1922798024));
			}
		}
		catch (Exception e)
		{
			logger.Warning(e, StringTable.Resolve(1922797572));
			// Rethrown after logging so the caller still observes the failure.
			throw;
		}
	}
}
