/*
 * Sends scan data, scan images, report files, report requests, survey answers and notifications to
 * one remote service through the HTTP helpers inherited from ApiClientBase. Each method follows
 * the same path: it throws at once if cancellation is already requested, builds a RequestBuilder
 * from ServiceUrl and an endpoint string resolved from StringTable, adds query parameters or a
 * body, and sends it. The five Task-returning methods await the call, log a warning when the
 * service answers false, and log and then rethrow any exception.
 */
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal sealed class ApiUploader : ApiClientBase, IScanRemoteApi
{
    /// <summary>
    /// Computed once per type. The logger below is named with the same resolved string, while the
    /// URL first goes through RemoveTrailingSegment.
    /// </summary>
    static readonly string ServiceUrl = RemoveTrailingSegment(StringTable.Resolve(1922800068));
    static readonly Logger Log = new Logger(StringTable.Resolve(1922800068));

    public ApiUploader(string baseAddress, Func<System.Net.Http.HttpMessageHandler> httpMessageHandlerFunc)
        : base(baseAddress, httpMessageHandlerFunc)
    {
    }

    public async Task UploadScanData(ScanData scanData, CancellationToken cancellationToken)
    {
        // The check sits outside the try block, so a token that is already cancelled on entry
        // throws without the warning being logged.
        if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

        try
        {
            var request = new RequestBuilder(ServiceUrl, RemoveJsonExtension(StringTable.Resolve(1922799554)));
            {
                // A false reply is only logged. The method still completes normally, so callers
                // cannot tell a refused upload from a successful one.
                if (!await PostAsync<ScanData, bool>(request, scanData, cancellationToken, Log).ConfigureAwait(false))
                {
                    Log.Warning(StringTable.Resolve(1922799146));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, StringTable.Resolve(1922799104));
            // A bare throw keeps the original stack trace after the warning is written.
            throw;
        }
    }

    public async Task UploadScanStream(ScanIdentity scanIdentity, Stream imageStream, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

        try
        {
            var request = new RequestBuilder(ServiceUrl, RemoveJsonExtension(StringTable.Resolve(1922800045)));
            {
                // The scan identity travels in the query string, while the image stream is sent as
                // the request body.
                request.AddQueryParameter(StringTable.Resolve(1922797701), scanIdentity);
                if (!await PostStreamAsync<bool>(request, imageStream, StringTable.Resolve(1922795860), cancellationToken, Log).ConfigureAwait(false))
                {
                    Log.Warning(StringTable.Resolve(1922800016));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, StringTable.Resolve(1922800105));
            throw;
        }
    }

    public async Task UploadReportFile(ScanIdentity scanIdentity, ReportKind reportKind, ReportFormat reportFormat, Language language, DateTimeOffset requestedAt, string reportId, Stream reportStream, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

        try
        {
            var request = new RequestBuilder(ServiceUrl, RemoveJsonExtension(StringTable.Resolve(1922799347)));
            {
                request.AddQueryParameter(StringTable.Resolve(1922797701), scanIdentity);
                // The casts box each enum value as Enum before it is handed to AddQueryParameter.
                request.AddQueryParameter(StringTable.Resolve(1922799314), (Enum)reportKind);
                request.AddQueryParameter(StringTable.Resolve(1922799297), (Enum)reportFormat);
                request.AddQueryParameter(StringTable.Resolve(1922799461), (Enum)language);
                request.AddQueryParameter(StringTable.Resolve(1922799918), requestedAt);
                request.AddQueryParameter(StringTable.Resolve(1922799900), reportId);
                // Sends the report with the same resolved third argument that UploadScanStream
                // uses for images.
                if (!await PostStreamAsync<bool>(request, reportStream, StringTable.Resolve(1922795860), cancellationToken, Log).ConfigureAwait(false))
                {
                    Log.Warning(StringTable.Resolve(1922799877));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, StringTable.Resolve(1922799957));
            throw;
        }
    }

    public async Task RequestLanguageReport(ScanIdentity scanIdentity, Language language, string text, ReportFormat? reportFormat, bool flagOne, bool flagTwo, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

        try
        {
            var request = new RequestBuilder(ServiceUrl, RemoveJsonExtension(StringTable.Resolve(1922799360)));
            {
                request.AddQueryParameter(StringTable.Resolve(1922797701), scanIdentity);
                request.AddQueryParameter(StringTable.Resolve(1922799461), (Enum)language);
                request.AddQueryParameter(StringTable.Resolve(1922799446), text);
                // A null reportFormat becomes a null Enum reference here, so AddQueryParameter's
                // handling of null decides what the service receives.
                request.AddQueryParameter(StringTable.Resolve(1922799430), (Enum)reportFormat);
                request.AddQueryParameter(StringTable.Resolve(1922799531), flagOne);
                request.AddQueryParameter(StringTable.Resolve(1922799513), flagTwo);
                // Unlike the other report and upload calls, this request is sent as a GET, with
                // every input carried in query parameters rather than a body.
                if (!await GetAsync<bool>(request, cancellationToken, Log).ConfigureAwait(false))
                {
                    Log.Warning(StringTable.Resolve(1922799492));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, StringTable.Resolve(1922799593));
            throw;
        }
    }

    public async Task SubmitCustomSurvey(ScanIdentity scanIdentity, CustomSurveyKind surveyKind, IEnumerable<KeyValuePair<string, string>> answers, DateTimeOffset answeredAt, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

        try
        {
            var request = new RequestBuilder(ServiceUrl, RemoveJsonExtension(StringTable.Resolve(1922799197)));
            {
                // The body is assembled from the arguments, with the caller's answer pairs
                // appended to the survey's Answers collection before posting.
                CustomSurveyData survey = new CustomSurveyData();
                survey.ScanIdentity = scanIdentity;
                survey.CustomSurveyKind = surveyKind;
                survey.AnsweredAt = answeredAt;
                survey.Answers.AddRange(answers);
                if (!await PostAsync<CustomSurveyData, bool>(request, survey, cancellationToken, Log).ConfigureAwait(false))
                {
                    Log.Warning(StringTable.Resolve(1922799169));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, StringTable.Resolve(1922799258));
            throw;
        }
    }

    public Task<bool> NotifyPersonChanged(PersonIdentity personIdentity, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

        try
        {
            var request = new RequestBuilder(ServiceUrl, RemoveJsonExtension(StringTable.Resolve(1922799654)));
            {
                request.AddQueryParameter(StringTable.Resolve(1922798361), personIdentity);
                // The task is returned without awaiting. The catch below therefore sees only
                // exceptions thrown while building the request or starting the call. A failure
                // inside the returned task reaches the caller without this warning, and a false
                // result is left for the caller to handle.
                Task<bool> result = GetAsync<bool>(request, cancellationToken, Log);
                return result;
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, StringTable.Resolve(1922799629));
            throw;
        }
    }

    public Task<bool> SendUserNotification(UserNotificationData notification, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();
        try
        {
            var request = new RequestBuilder(ServiceUrl, RemoveJsonExtension(StringTable.Resolve(1922799714)));
            {
                // As in NotifyPersonChanged, the unawaited task is handed back, so its result and
                // any later fault go to the caller and are not logged here.
                Task<bool> result = PostAsync<UserNotificationData, bool>(request, notification, cancellationToken, Log);
                return result;
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, StringTable.Resolve(1922799685));
            throw;
        }
    }
}
