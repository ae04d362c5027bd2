/// <summary>
/// Asynchronous scan-library client. It lists a person's scans under an OrgUnitCodeFilter,
/// downloads a scan with a progress callback taking a double, fetches metadata together with a
/// server status as one tuple, and opens a scan as a stream. Reports, addressed by scan, ReportKind
/// and an integer version, are uploaded as a byte array and fetched as a BinaryPayload; one can
/// also be emailed as a named attachment. Other calls read MADRS scores, a note and accessibility
/// data, set the archived flag, person and org-unit grants, and resolve an org-unit code by name.
/// Only DownloadScan and GetScanMetadataAsync accept a CancellationToken.
/// </summary>
internal interface IScanServiceClient
{
    System.Threading.Tasks.Task<Gallabex.Communication.Shared.ScanDescriptor[]> GetScanList(
        Gallabex.BaseDataTypes.PersonIdentity person,
        Gallabex.BaseDataTypes.OrgUnitCodeFilter filter);
    System.Threading.Tasks.Task<System.Boolean> DownloadScan(
        Gallabex.Communication.Shared.ScanDescriptor scan,
        System.Threading.CancellationToken cancellationToken,
        System.Action<System.Double> progress);
    System.Threading.Tasks.Task<System.Tuple<ScanRecord, Gallabex.Communication.Shared.ScanServerStatus>> GetScanMetadataAsync(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task<System.IO.Stream> OpenScanStream(
        Gallabex.BaseDataTypes.ScanIdentity scan);
    System.Threading.Tasks.Task<System.Boolean> UploadReport(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        Gallabex.BaseDataTypes.ReportKind kind,
        System.Int32 version,
        System.Byte[] data);
    System.Threading.Tasks.Task<BinaryPayload> GetReport(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        Gallabex.BaseDataTypes.ReportKind kind,
        System.Int32 version);
    System.Threading.Tasks.Task<MadrsScores> GetMADRSDataAsync(
        Gallabex.BaseDataTypes.ScanIdentity scan);
    System.Threading.Tasks.Task<System.Boolean> SendReportByEmailAsync(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        System.String recipient,
        System.String subject,
        System.String message,
        System.Byte[] attachment,
        System.String fileName);
    System.Threading.Tasks.Task<System.String> GetScanNote(
        Gallabex.BaseDataTypes.ScanIdentity scan);
    System.Threading.Tasks.Task<Gallabex.Communication.Shared.ScansAccessibilityData> GetScanAccessibility(
        Gallabex.BaseDataTypes.ScanIdentity scan);
    System.Threading.Tasks.Task<System.Boolean> SetScanArchived(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        System.Boolean archived);
    System.Threading.Tasks.Task<System.Boolean> RenamePersonInLibraryAsync(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        Gallabex.BaseDataTypes.PersonIdentity person,
        System.Boolean granted);
    System.Threading.Tasks.Task<System.Boolean> SetScanOrgUnitAccess(
        Gallabex.BaseDataTypes.ScanIdentity scan,
        Gallabex.BaseDataTypes.OrgUnitCode orgUnit,
        System.Boolean granted);
    System.Threading.Tasks.Task<Gallabex.BaseDataTypes.OrgUnitCode> GetOrgUnitCode(
        System.String name);
}
