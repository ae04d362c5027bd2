/*
 * Wraps a remote scan service as an HTTP client. Each public method checks the token, then builds
 * a request against the shared service path, adds its identifiers as query parameters, and hands
 * it to a base-class helper (GetAsync, PostAsync, PostContentAsync or DownloadToStreamAsync). On
 * any exception it logs a warning naming the scan, person or code, then rethrows. Methods marked
 * async catch failures from the whole transfer. The plain Task-returning methods return the
 * helper's task directly, so they only catch exceptions raised while building the request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;
using Gallabex.Communication.Tools;
using Gallabex.MovementLab.Common;
using Gallabex.MovementLab.Common.CrossCutting.Common;
using Gallabex.MovementLab.Common.CrossCutting.Extensions;
using Gallabex.MovementLab.Common.CrossCutting.Shared;
using Gallabex.MovementLab.Common.Twin;
using System.Runtime.CompilerServices;

internal sealed class ScanApiClient : ApiClientBase, IScanApi
{
	/// <summary>
	/// Built from the same table entry as the logger name, with its trailing segment removed by
	/// RemoveTrailingSegment; every request in this class starts from this path.
	/// </summary>
	private static readonly string ServicePath = RemoveTrailingSegment(StringTable.Resolve(1922798905));

	/// <summary>
	/// Shared by all methods for the warnings logged before each rethrow.
	/// </summary>
	private static readonly Logger Log = new Logger(StringTable.Resolve(1922798905));

	public ScanApiClient(string baseAddress, Func<HttpMessageHandler> httpMessageHandlerFunc)
		: base(baseAddress, httpMessageHandlerFunc)
	{
	}

	public async Task<ScanDescriptor[]> GetScansOwnedByPersonAsync(PersonIdentity person, CancellationToken token)
	{
		// This check sits outside the try, so a token that is already cancelled throws without a
		// warning being logged.
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798395)));
			request.AddQueryParameter(StringTable.Resolve(1922798361), person);
			// The base helper turns the response into the array type; the caller gets that result
			// unchanged.
			return await GetAsync<ScanDescriptor[]>(request, token, Log).ConfigureAwait(false);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798340), person));
			// A bare throw keeps the original stack trace after logging.
			throw;
		}
	}

	public async Task<bool> FetchScanRawDataAsync(ScanIdentity scan, Stream stream, Action<double, string> progress, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798184)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			// The tracker gets the caller's callback and the destination stream, and reports
			// progress while the download writes into that stream.
			ProgressTracker tracker = new ProgressTracker(progress, stream);
			Task<string> transfer = DownloadToStreamAsync(request, stream, token, StringTable.Resolve(1922798157), Log);
			// This waits for the transfer while reporting progress. Awaiting the transfer task
			// again on the next line then yields its content type, or rethrows its exception into
			// the catch below.
			await tracker.WaitWithProgressAsync(transfer, token).ConfigureAwait(false);
			string contentType = await transfer.ConfigureAwait(false);
			// Returns true only when the reported content type equals the same expected type that
			// was passed to the download; any other type gives false, not an exception.
			return contentType == StringTable.Resolve(1922798157);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798261), scan));
			throw;
		}
	}

	public async Task<CustomSurveyData[]> GetCustomSurveyDataAsync(ScanIdentity scan, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798422)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			return await GetAsync<CustomSurveyData[]>(request, token, Log).ConfigureAwait(false);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798522), scan));
			throw;
		}
	}

	public async Task<bool> UploadReportAsync(ScanIdentity scan, byte[] data, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922797735)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			// A null or zero-length report leaves the content null, so the post is sent without a
			// body.
			HttpContent content = null;
			if (data != null && data.Length != 0)
			{
				content = new ByteArrayContent(data);
				// This content type comes from the same table entry that DownloadReportAsync
				// expects back.
				content.Headers.ContentType = new MediaTypeHeaderValue(StringTable.Resolve(1922795797));
			}
			return await PostContentAsync<bool>(request, content, token, Log).ConfigureAwait(false);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922797810), scan));
			throw;
		}
	}

	public async Task<byte[]> DownloadReportAsync(ScanIdentity scan, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798530)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			// The buffer is disposed on every exit path; ToArray copies its bytes first, so the
			// returned array stays valid.
			using (MemoryStream buffer = new MemoryStream())
			{
				string contentType = await DownloadToStreamAsync(request, buffer, token, StringTable.Resolve(1922795797), Log).ConfigureAwait(false);
				// A response of an unexpected type gives null rather than an exception.
				if (contentType != StringTable.Resolve(1922795797))
				{
					return null;
				}
				// An empty body also gives null, so callers cannot tell it from a type mismatch by
				// the result alone.
				if (buffer.Length == 0L)
				{
					return null;
				}
				return buffer.ToArray();
			}
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798112), scan));
			throw;
		}
	}

	public async Task<bool> SendReportByEmailAsync(ScanIdentity scan, string recipient, string subject, string message, byte[] attachment, string fileName, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798217)));
			// Unlike the other calls, the scan goes in the posted body together with the mail
			// fields, not as a query parameter.
			SendReportByEmailParameters parameters = new SendReportByEmailParameters
			{
				ScanIdentity = scan,
				ToAddress = recipient,
				Subject = subject,
				Message = message,
				ReportBody = attachment,
				ReportFileName = fileName
			};
			return await PostAsync<SendReportByEmailParameters, bool>(request, parameters, token, Log).ConfigureAwait(false);
		}
		catch (Exception exception)
		{
			// Both the scan and the recipient go into the warning text.
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798316), scan, recipient));
			throw;
		}
	}

	public async Task<string> GetScanNoteAsync(ScanIdentity scan, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798472)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			return await GetAsync<string>(request, token, Log).ConfigureAwait(false);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798576), scan));
			throw;
		}
	}

	/// <summary>
	/// This method is not async, so a failure inside the returned task reaches the caller without a
	/// warning; only errors while building the request are logged here.
	/// </summary>
	public Task<ScansAccessibilityData> GetScanAccessibilityAsync(ScanIdentity scan, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798875)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			return GetAsync<ScansAccessibilityData>(request, token, Log);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798966), scan));
			throw;
		}
	}

	public Task<bool> SetScanArchivedAsync(ScanIdentity scan, bool all, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922799034)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			// The boolean flag uses the same query key here as in the rename and org-unit calls.
			request.AddQueryParameter(StringTable.Resolve(1922799012), all);
			// Posts with a null body object; all inputs travel in the query string.
			return PostAsync<object, bool>(request, null, token, Log);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798976), scan));
			throw;
		}
	}

	public Task<bool> RenamePersonInLibraryAsync(ScanIdentity scan, PersonIdentity person, bool all, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922799072)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			// The person goes under its own key next to the scan and the flag.
			request.AddQueryParameter(StringTable.Resolve(1922799048), person);
			request.AddQueryParameter(StringTable.Resolve(1922799012), all);
			return PostAsync<object, bool>(request, null, token, Log);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798640), scan));
			throw;
		}
	}

	public Task<bool> AssignScanToOrgUnitAsync(ScanIdentity scan, OrgUnitCode orgUnit, bool all, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798597)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			// The org unit is added under a different key from the one GetScanServerStatusAsync
			// uses for its org unit.
			request.AddQueryParameter(StringTable.Resolve(1922798705), orgUnit);
			request.AddQueryParameter(StringTable.Resolve(1922799012), all);
			return PostAsync<object, bool>(request, null, token, Log);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798684), scan));
			throw;
		}
	}

	public Task<ScanServerStatus> GetScanServerStatusAsync(ScanIdentity scan, OrgUnitCode orgUnit, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798782)));
			request.AddQueryParameter(StringTable.Resolve(1922797701), scan);
			request.AddQueryParameter(StringTable.Resolve(1922798751), orgUnit);
			// The status comes from the task returned by GetAsync; as with the other non-async
			// methods, errors from that task are not logged.
			return GetAsync<ScanServerStatus>(request, token, Log);
		}
		catch (Exception exception)
		{
			Log.Warning(exception, string.Format(StringTable.Resolve(1922798732), scan));
			throw;
		}
	}

	public Task<OrgUnitCode> ResolveOrgUnitCodeAsync(string code, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		try
		{
			RequestBuilder request = new RequestBuilder(ServicePath, RemoveJsonExtension(StringTable.Resolve(1922798812)));
			// The raw code string is sent as is; it is not checked first, so null or empty values
			// reach the request builder.
			request.AddQueryParameter(StringTable.Resolve(1922798789), code);
			return GetAsync<OrgUnitCode>(request, token, Log);
		}
		catch (Exception exception)
		{
			// The message is built by concatenation, putting the code between two table entries; a
			// null code shows up as an empty segment.
			Log.Warning(exception, StringTable.Resolve(1922799410) + code + StringTable.Resolve(1922799368));
			throw;
		}
	}
}
