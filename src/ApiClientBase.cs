/*
 * Base for HTTP API clients that build request URLs, send GET and POST calls through a fresh
 * HttpClient per call, and turn responses into typed JSON results, byte arrays or a copied stream.
 * Every request method follows the same path. CreateHttpClient builds a client on baseAddress and
 * the request is sent. A 404 may short-circuit to a default value. Failed statuses then go through
 * LogFailedResponseAsync or ThrowForStatus. Errors are funnelled into ApiCallFailedException
 * carrying baseAddress, while caller cancellation and AbortException pass through unchanged.
 * Subclasses describe each call with RequestBuilder, which joins base path, resource and query
 * parameters into the relative URL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Converters;
using Gallabex.BaseDataTypes;

internal abstract class ApiClientBase
{
    /// <summary>
    /// Applied only by PostContentAsync and DownloadToStreamAsync, whose uploads and downloads may
    /// be large. The other methods keep HttpClient's default timeout.
    /// </summary>
    private static readonly TimeSpan RequestTimeout;

    private static System.Net.Security.RemoteCertificateValidationCallback certificateValidationCallback;

    /// <summary>
    /// Must be an absolute URI, since CreateHttpClient parses it into BaseAddress. It is also the
    /// text carried by ApiCallFailedException when a call fails.
    /// </summary>
    private readonly string baseAddress;

    /// <summary>
    /// Invoked once for every client created, so each call gets its own handler. It may be null, in
    /// which case CreateHttpClient falls back to a plain HttpClientHandler.
    /// </summary>
    private readonly Func<HttpMessageHandler> httpMessageHandlerFunc;

    /// <summary>
    /// Called from the static constructor, so it runs once, before any member of the class is first
    /// used. An exception here would surface as a TypeInitializationException on first use.
    /// </summary>
    private static void InitializeFromResources()
    {
        CryptoTransform transform = ResourceLoader.GetSharedStore();
        string text = "<&^><R[]\\4";
        transform.cjj(ResourceLoader.GetManifestStream(), text, null);
    }

    /// <summary>
    /// Has the shape of a RemoteCertificateValidationCallback. The accept or reject decision is
    /// whatever the resource-backed call returns, cast to bool.
    /// </summary>
    private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        string text = "OY*)oR[]\\4";
        object[] array = new object[4]
        {
            sender,
            certificate,
            chain,
            sslPolicyErrors
        };
        return (bool)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), text, array);
    }

    static ApiClientBase()
    {
        // Assigned before InitializeFromResources runs, so the timeout is already in place if that
        // step touches the class.
        RequestTimeout = TimeSpan.FromMinutes(20.0);
        InitializeFromResources();
    }

    protected ApiClientBase(string baseAddress, Func<HttpMessageHandler> httpMessageHandlerFunc)
    {
        this.baseAddress = baseAddress;
        this.httpMessageHandlerFunc = httpMessageHandlerFunc;
    }

    protected HttpClient CreateHttpClient(string accept)
    {
        // The null-conditional covers both a missing factory and a factory that returns null.
        HttpMessageHandler httpMessageHandler = httpMessageHandlerFunc?.Invoke() ?? new HttpClientHandler();
        HttpClient result = HttpClientFactory.Create(httpMessageHandler);
        result.BaseAddress = new Uri(baseAddress);
        result.DefaultRequestHeaders.Accept.Clear();
        // A null accept value becomes application/octet-stream. The JSON methods pass null, and
        // the JSON formatter still reads the body afterwards regardless of this header.
        result.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(accept ?? "application/octet-stream"));
        return result;
    }

    protected async Task<TResult> GetAsync<TResult>(RequestBuilder apiCall, CancellationToken cancellationToken, Logger logger)
    {
        try
        {
            using (HttpClient client = CreateHttpClient(null))
            {
                HttpResponseMessage response = await client.GetAsync(apiCall.ToString(), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                // A 404 yields null or default only when TResult is a reference or nullable type.
                // For a plain value type such as int, a 404 falls through to the status check and
                // ends as an exception.
                if (response.StatusCode == HttpStatusCode.NotFound && ReflectionHelpers.IsReferenceOrNullableType(typeof(TResult)))
                {
                    return default(TResult);
                }
                // With a logger, the failure is logged and then thrown inside
                // LogFailedResponseAsync. Without one, it is thrown directly. Either way, a
                // non-success status never reaches the body-reading code.
                if (logger != null)
                {
                    await LogFailedResponseAsync(response, logger, apiCall.GetResource()).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    ThrowForStatus(response);
                }
                // byte[] results skip JSON and return the raw body. The double cast through object
                // is needed because the generic TResult cannot be cast from byte[] directly.
                if (typeof(TResult) == typeof(byte[]))
                {
                    return (TResult)(object)(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext: false));
                }
                return await response.Content.ReadAsAsync<TResult>(new JsonMediaTypeFormatter[1]
                {
                    CreateJsonFormatter()
                }, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
        catch (OperationCanceledException ex)
        {
            // Only a cancellation whose own token reports cancellation is rethrown as is. Any
            // other OperationCanceledException is logged and reported as a failed call.
            if (ex.CancellationToken.IsCancellationRequested)
            {
                throw;
            }
            logger?.Warning(ex, "{0}: Operation exception", new object[] { apiCall.GetResource() });
            throw new ApiCallFailedException(baseAddress);
        }
        catch (AbortException)
        {
            // This clause sits before the catch-all so that AbortException escapes unwrapped.
            // Catch clauses are tried in order.
            throw;
        }
        catch (Exception ex3)
        {
            // The catch-all also catches the exceptions raised by ThrowForStatus. Callers
            // therefore receive ApiCallFailedException(baseAddress) for those too, unless they
            // derive from AbortException.
            logger?.Warning(ex3, "{0}: Operation exception", new object[] { apiCall.GetResource() });
            throw new ApiCallFailedException(baseAddress);
        }
    }

    protected async Task<TResult> PostAsync<TParam, TResult>(RequestBuilder apiCall, TParam param, CancellationToken cancellationToken, Logger logger)
    {
        // One formatter, with enums as names, serializes the request body and then reads the
        // response, so both directions use the same enum format.
        JsonMediaTypeFormatter jsonMediaTypeFormatter = CreateJsonFormatter();
        try
        {
            using (HttpClient httpClient = CreateHttpClient(null))
            {
                HttpResponseMessage httpResponseMessage;
                // A null param sends a POST with no body. When TParam is a value type, param is
                // never null and is always serialized.
                if (param != null)
                {
                    httpResponseMessage = await httpClient.PostAsync(apiCall.ToString(), param, jsonMediaTypeFormatter, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    httpResponseMessage = await httpClient.PostAsync(apiCall.ToString(), (HttpContent)null, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound && ReflectionHelpers.IsReferenceOrNullableType(typeof(TResult)))
                {
                    return default(TResult);
                }
                if (logger != null)
                {
                    await LogFailedResponseAsync(httpResponseMessage, logger, apiCall.GetResource()).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    ThrowForStatus(httpResponseMessage);
                }
                if (typeof(TResult) == typeof(byte[]))
                {
                    return (TResult)(object)(await httpResponseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext: false));
                }
                return await httpResponseMessage.Content.ReadAsAsync<TResult>(new JsonMediaTypeFormatter[1]
                {
                    jsonMediaTypeFormatter
                }, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
        catch (OperationCanceledException ex)
        {
            if (ex.CancellationToken.IsCancellationRequested)
            {
                throw;
            }
            logger?.Warning(ex, "{0}: Operation exception", new object[] { apiCall.GetResource() });
            throw new ApiCallFailedException(baseAddress);
        }
        catch (AbortException)
        {
            throw;
        }
        catch (Exception ex3)
        {
            logger?.Warning(ex3, "{0}: Operation exception", new object[] { apiCall.GetResource() });
            throw new ApiCallFailedException(baseAddress);
        }
    }

    protected async Task<TResult> PostStreamAsync<TResult>(RequestBuilder apiCall, Stream data, string dataContentType, CancellationToken cancellationToken, Logger logger)
    {
        // Disposing StreamContent also disposes the data stream, so callers should not reuse data
        // after this returns.
        using (StreamContent content = new StreamContent(data))
        {
            // This runs before PostContentAsync's try block. An invalid or empty dataContentType
            // therefore throws its own format or argument exception rather than
            // ApiCallFailedException.
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(dataContentType);
            return await PostContentAsync<TResult>(apiCall, content, cancellationToken, logger).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    protected async Task<TResult> PostContentAsync<TResult>(RequestBuilder apiCall, HttpContent content, CancellationToken cancellationToken, Logger logger)
    {
        try
        {
            using (HttpClient client = CreateHttpClient(null))
            {
                // Set before the first request, as HttpClient requires.
                client.Timeout = RequestTimeout;
                HttpResponseMessage response = await client.PostAsync(apiCall.ToString(), content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                // Unlike GetAsync and PostAsync, there is no 404 shortcut here, so a 404 always
                // ends in an exception.
                if (logger != null)
                {
                    await LogFailedResponseAsync(response, logger, apiCall.GetResource()).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    ThrowForStatus(response);
                }
                if (typeof(TResult) == typeof(byte[]))
                {
                    return (TResult)(object)(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext: false));
                }
                JsonMediaTypeFormatter jsonMediaTypeFormatter = CreateJsonFormatter();
                // No cancellation token is passed here, so cancellation only affects the send, not
                // the reading of the body.
                return await response.Content.ReadAsAsync<TResult>(new JsonMediaTypeFormatter[1]
                {
                    jsonMediaTypeFormatter
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
        catch (OperationCanceledException ex)
        {
            if (ex.CancellationToken.IsCancellationRequested)
            {
                throw;
            }
            logger?.Warning(ex, "{0}: Operation exception", new object[] { apiCall.GetResource() });
            throw new ApiCallFailedException(baseAddress);
        }
        catch (AbortException)
        {
            throw;
        }
        catch (Exception ex3)
        {
            logger?.Warning(ex3, "{0}: Operation exception", new object[] { apiCall.GetResource() });
            throw new ApiCallFailedException(baseAddress);
        }
    }

    protected async Task<string> DownloadToStreamAsync(RequestBuilder apiCall, Stream destination, CancellationToken cancellationToken, string acceptHeader, Logger logger)
    {
        try
        {
            using (HttpClient client = CreateHttpClient(acceptHeader))
            {
                client.Timeout = RequestTimeout;
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                // into destination instead of being buffered in memory first.
                HttpResponseMessage response = await client.GetAsync(apiCall.ToString(), HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                // A 404 empties destination and returns null, whatever the stream held before. The
                // destination stream must support SetLength.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    destination.SetLength(0L);
                    return null;
                }
                if (logger != null)
                {
                    await LogFailedResponseAsync(response, logger, apiCall.GetResource()).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    ThrowForStatus(response);
                }
                // The stream is pre-sized to Content-Length, or to 0 when the header is absent.
                // For example, a 10,000-byte response sets the length to 10000 before 4096-byte
                // chunks are copied in.
                destination.SetLength(response.Content.Headers.ContentLength.GetValueOrDefault());
                using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    await source.CopyToAsync(destination, 4096, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                // Returns the media type only, without parameters such as charset.
                return response.Content.Headers.ContentType.MediaType;
            }
        }
        catch (OperationCanceledException ex)
        {
            if (ex.CancellationToken.IsCancellationRequested)
            {
                throw;
            }
            logger?.Warning(ex, "{0}: Operation exception", new object[] { apiCall.GetResource() });
            throw new ApiCallFailedException(baseAddress);
        }
        catch (AbortException)
        {
            throw;
        }
        catch (Exception ex3)
        {
            logger?.Warning(ex3, "{0}: Operation exception", new object[] { apiCall.GetResource() });
            throw new ApiCallFailedException(baseAddress);
        }
    }

    /// <summary>
    /// A new formatter is built for each use. StringEnumConverter writes and reads enums by their
    /// names rather than their numbers.
    /// </summary>
    private static JsonMediaTypeFormatter CreateJsonFormatter()
    {
        JsonMediaTypeFormatter jsonMediaTypeFormatter = new JsonMediaTypeFormatter();
        jsonMediaTypeFormatter.SerializerSettings.Converters.Add(new StringEnumConverter());
        return jsonMediaTypeFormatter;
    }

    /// <summary>
    /// logger must be non-null, because it is called directly. Callers only pass a logger they have
    /// already null-checked.
    /// </summary>
    protected static async Task LogFailedResponseAsync(HttpResponseMessage response, Logger logger, string apiCall)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }
        string body = null;
        // Failures while reading the body are swallowed so that logging still happens, just
        // without the body.
        try
        {
            body = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
        }
        catch
        {
        }
        // One of four message templates is chosen by whether the resource name and the body are
        // available. The status code is always included.
        if (apiCall != null)
        {
            if (body != null)
            {
                logger.Warning(StringTable.Resolve(1922800396), new object[] { apiCall, response.StatusCode, body });
            }
            else
            {
                logger.Warning(StringTable.Resolve(1922800488), new object[] { apiCall, response.StatusCode });
            }
        }
        else if (body != null)
        {
            logger.Warning(StringTable.Resolve(1922800457), new object[] { response.StatusCode, body });
        }
        else
        {
            logger.Warning(StringTable.Resolve(1922800553), new object[] { response.StatusCode });
        }
        // After logging, a failed response always throws, so callers can treat a return from this
        // method as success.
        ThrowForStatus(response);
    }

    /// <summary>
    /// Order matters. The unauthorized check runs first, so 401 and most 403s become
    /// ExpiredSessionException. 400, 5xx and the one 403 reason phrase excluded there become
    /// ServerException. Anything else, such as 404 or 409, becomes ApiCallFailedException.
    /// </summary>
    protected static void ThrowForStatus(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }
        if (IsUnauthorized(response))
        {
            throw new ExpiredSessionException(response.ReasonPhrase);
        }
        if (IsTransientFailure(response))
        {
            throw new ServerException(response.ReasonPhrase);
        }
        throw new ApiCallFailedException();
    }

    protected static bool IsUnauthorized(HttpResponseMessage response)
    {
        // A 403 whose reason phrase equals this literal, ignoring case, is not treated as an
        // expired session. IsTransientFailure classifies it as a server error instead.
        if (response.StatusCode == HttpStatusCode.Forbidden && string.Compare(response.ReasonPhrase, "Forbidden*?", StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            return false;
        }
        if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
        {
            return true;
        }
        return false;
    }

    protected static bool IsTransientFailure(HttpResponseMessage response)
    {
        // True for 400, for every status of 500 or above, and for the 403 with the literal reason
        // phrase. For example, 404 gives false and 503 gives true.
        if (response.StatusCode != HttpStatusCode.BadRequest && (int)response.StatusCode < 500 && (response.StatusCode != HttpStatusCode.Forbidden || string.Compare(response.ReasonPhrase, "Forbidden*?", StringComparison.InvariantCultureIgnoreCase) != 0))
        {
            return false;
        }
        return true;
    }

    protected static string RemoveTrailingSegment(string url)
    {
        if (url.EndsWith("/base", StringComparison.InvariantCultureIgnoreCase))
        {
            url = url.Substring(0, url.Length - 5);
        }
        return url;
    }

    protected static string RemoveJsonExtension(string url)
    {
        if (url.EndsWith("/web", StringComparison.InvariantCultureIgnoreCase))
        {
            url = url.Substring(0, url.Length - 4);
        }
        return url;
    }

    /// <summary>
    /// Holds the pieces of one relative request URL. ToString is what the request methods send, and
    /// GetResource names the call in log messages.
    /// </summary>
    protected sealed class RequestBuilder
    {
        private readonly string basePath;

        private readonly string resource;

        /// <summary>
        /// Kept as a list, so insertion order is preserved and a name added twice appears twice in
        /// the query.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

        public RequestBuilder(string basePath, string resource)
        {
            this.basePath = basePath;
            this.resource = resource;
        }

        public string GetBasePath()
        {
            return basePath;
        }

        public string GetResource()
        {
            return resource;
        }

        public override string ToString()
        {
            string result = GetBasePath() + StringTable.Resolve(1922800526) + GetResource();
            if (parameters.Count != 0)
            {
                // FormUrlEncodedContent percent-encodes names and values and joins the pairs with
                // ampersands. The content is in memory, so waiting on Result completes without
                // I/O.
                result = result + StringTable.Resolve(1922800518) + new FormUrlEncodedContent(parameters).ReadAsStringAsync().Result;
            }
            return result;
        }

        public void AddQueryParameter(string name, string value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value));
        }

        public void AddQueryParameter(string name, bool value)
        {
            // Invariant bool formatting gives True or False, whatever the current culture.
            parameters.Add(new KeyValuePair<string, string>(name, value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Enum names are used, matching the StringEnumConverter used for JSON bodies. A null value
        /// is added as a null string.
        /// </summary>
        public void AddQueryParameter(string name, Enum value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value?.ToString()));
        }

        public void AddQueryParameter(string name, DateTime value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value.ToString(StringTable.Resolve(1922800638), CultureInfo.InvariantCulture)));
        }

        public void AddQueryParameter(string name, DateTimeOffset value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value.ToString(StringTable.Resolve(1922800630), CultureInfo.InvariantCulture)));
        }

        public void AddQueryParameter(string name, OrgUnitCode value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value?.ToString()));
        }

        public void AddQueryParameter(string name, PersonIdentity value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value?.ToString()));
        }

        public void AddQueryParameter(string name, ScanIdentity value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value?.ToString(StringTable.Resolve(1922795172))));
        }

        /// <summary>
        /// The caller's format is applied with the invariant culture. For example, 1.5m with F2
        /// gives 1.50 even under a culture that uses a decimal comma.
        /// </summary>
        public void AddQueryParameter(string name, IFormattable value, string format)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value?.ToString(format, CultureInfo.InvariantCulture)));
        }
    }
}
