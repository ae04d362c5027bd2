using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;

/// <summary>
/// The scan service calls ScanRepository makes, served by ScanApiClient. The bool of the three
/// Set/Assign/Rename calls means "all accessible scans of the person", as ScanRepository uses it.
/// </summary>
internal interface IScanApi
{
    /// <summary>
    /// Each call takes a token, so a caller can pass one to cancel the pending request.
    /// </summary>
    Task<ScanDescriptor[]> GetScansOwnedByPersonAsync(PersonIdentity person, CancellationToken token);

    Task<bool> FetchScanRawDataAsync(ScanIdentity scan, Stream stream, Action<double, string> progress, CancellationToken token);

    Task<CustomSurveyData[]> GetCustomSurveyDataAsync(ScanIdentity scan, CancellationToken token);

    Task<bool> UploadReportAsync(ScanIdentity scan, byte[] data, CancellationToken token);

    Task<byte[]> DownloadReportAsync(ScanIdentity scan, CancellationToken token);

    Task<bool> SendReportByEmailAsync(ScanIdentity scan, string recipient, string subject, string message, byte[] attachment, string fileName, CancellationToken token);

    Task<string> GetScanNoteAsync(ScanIdentity scan, CancellationToken token);

    Task<ScansAccessibilityData> GetScanAccessibilityAsync(ScanIdentity scan, CancellationToken token);

    Task<bool> SetScanArchivedAsync(ScanIdentity scan, bool all, CancellationToken token);

    Task<bool> RenamePersonInLibraryAsync(ScanIdentity scan, PersonIdentity person, bool all, CancellationToken token);

    Task<bool> AssignScanToOrgUnitAsync(ScanIdentity scan, OrgUnitCode orgUnit, bool all, CancellationToken token);

    Task<ScanServerStatus> GetScanServerStatusAsync(ScanIdentity scan, OrgUnitCode orgUnit, CancellationToken token);

    Task<OrgUnitCode> ResolveOrgUnitCodeAsync(string code, CancellationToken token);
}
