/// <summary>
/// Asynchronous remote operations, most keyed by a ScanIdentity, and every one takes a
/// CancellationToken as its last parameter. Scan content is uploaded either as a ScanData object or
/// as a raw stream, and report files are uploaded as a stream labelled with kind, format, language,
/// creation time and name. RequestLanguageReport sends a language, text, an optional format and two
/// boolean flags, and SubmitCustomSurvey sends string key/value answers with a submission time.
/// NotifyPersonChanged and SendUserNotification complete with a boolean result, while the other
/// calls complete with no value.
/// </summary>
internal interface IScanRemoteApi
{
    System.Threading.Tasks.Task UploadScanData(
        Gallabex.Communication.Shared.ScanData scan,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task UploadScanStream(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        System.IO.Stream stream,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task UploadReportFile(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        Gallabex.BaseDataTypes.ReportKind kind,
        Gallabex.BaseDataTypes.ReportFormat format,
        Gallabex.BaseDataTypes.Language language,
        System.DateTimeOffset created,
        System.String name,
        System.IO.Stream stream,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task RequestLanguageReport(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        Gallabex.BaseDataTypes.Language language,
        System.String text,
        System.Nullable<Gallabex.BaseDataTypes.ReportFormat> format,
        System.Boolean firstFlag,
        System.Boolean secondFlag,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task SubmitCustomSurvey(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        Gallabex.BaseDataTypes.CustomSurveyKind kind,
        System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.String, System.String>> answers,
        System.DateTimeOffset submitted,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task<System.Boolean> NotifyPersonChanged(
        Gallabex.BaseDataTypes.PersonIdentity person,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task<System.Boolean> SendUserNotification(
        Gallabex.Communication.Shared.UserNotificationData notification,
        System.Threading.CancellationToken cancellationToken);
}
