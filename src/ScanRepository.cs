/*
 * Combines a remote scan service with a local scan store so that scans, reports and survey answers
 * can be listed, fetched and changed. Reads try the local store or the server first and then bring
 * the other side in line. Stale local copies are deleted, scans are moved to the server's org
 * unit, and downloaded data is cached. Changes made on the server (archive, rename, org unit
 * access) are applied to the local copies only after the server call returns true. The org unit
 * filter comes from the current user's accessible org units when the user service provides them.
 */
using Gallabex.Authentication;
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;
using Gallabex.Questionnaire;
using Gallabex.Storage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal sealed class ScanRepository : IScanServiceClient
{
    /// <summary>
    /// Win32 error codes compared against the low 16 bits of an IOException's HResult in
    /// HandleStorageFull.
    /// </summary>
    private const int ErrorHandleDiskFull = 39;
    private const int ErrorDiskFull = 112;

    private readonly IScansStorage m_localStorage;
    private readonly IAuthenticationContext m_authentication;
    /// <summary>
    /// Remote scan API obtained from the service locator's report service. Every server call in
    /// this class goes through it.
    /// </summary>
    private readonly IScanApi m_rootClient;
    /// <summary>
    /// Used only to read the current user, whose accessible org units become the local listing
    /// filter.
    /// </summary>
    private readonly IUserService m_UserClient;
    private readonly static Logger log = new Logger(nameof(ScanRepository));

    public ScanRepository(IScansStorage localStorage, IServiceLocator services, IAuthenticationContext authentication)
    {
        m_localStorage = localStorage;
        m_authentication = authentication;
        m_rootClient = services.GetReportService();
        m_UserClient = services.GetUserService();
    }

    /// <summary>
    /// Server scans come first in the result, followed by local-only scans that survived a per-scan
    /// server status check.
    /// </summary>
    public async Task<ScanDescriptor[]> GetScanList(PersonIdentity person, OrgUnitCodeFilter orgUnitFilter)
    {
        var serverDescriptors = await m_rootClient.GetScansOwnedByPersonAsync(person, CancellationToken.None).ConfigureAwait(false);

        // A null server answer is treated as an empty list, so every local scan counts as
        // local-only.
        if (serverDescriptors == null)
            serverDescriptors = new ScanDescriptor[0];

        var serverIdentities = serverDescriptors.Select(b => b.ScanIdentity).ToList();

        try
        {
            // The current user's org units replace the caller's filter. The caller's filter is
            // kept when the user lookup returns null, and also when it throws, because the
            // exception is only logged.
            orgUnitFilter = await GetMyOrgUnitFilter().ConfigureAwait(false) ?? orgUnitFilter;
        }
        catch (Exception ex)
        {
            log.Warning(ex, StringTable.Resolve(1922817546));
        }

        // Keeps only local scans whose identity is not already in the server list, so a scan held
        // in both places is listed once, from the server.
        var localDescriptors = m_localStorage
            .EnumeratePersonScans(person, orgUnitFilter)
            .Where(a => !serverIdentities.Contains(a.GetScanIdentity()))
            .Select(MakeScanDescriptor)
            .ToList();

        // Walks the list backwards so that RemoveAt(i) only shifts entries that have already been
        // checked.
        for (int i = localDescriptors.Count - 1; i >= 0; i--)
        {
            var descriptor = localDescriptors[i];
            try
            {
                var check = await m_rootClient.GetScanServerStatusAsync(descriptor.ScanIdentity, descriptor.OwnerOrgUnit, CancellationToken.None).ConfigureAwait(false);
                // NoRawData, Deleted and Renamed remove the scan from the result and from local
                // storage. Any other status, or a failed status call, keeps the local copy listed.
                if (check == ScanServerStatus.NoRawData || check == ScanServerStatus.Deleted
                    || check == ScanServerStatus.Renamed)
                {
                    log.Info(string.Format("Deleting from local repository scan {0} - current server status is {1}", descriptor.ScanIdentity, check));
                    localDescriptors.RemoveAt(i);
                    m_localStorage.DeleteScan(descriptor.ScanIdentity, false);
                }
            }
            catch (Exception ex)
            {
                log.Warning(ex, string.Format("Error fetching remote status of local scan {0}", descriptor.ScanIdentity));
            }
        }

        return serverDescriptors.Concat(localDescriptors).ToArray();
    }

    private static ScanDescriptor MakeScanDescriptor(ScanRecord a) => a == null ? null : new ScanDescriptor(a.GetScanIdentity(), a.GetOrgUnitCode());

    /// <summary>
    /// Returns true when the raw data is in local storage after the call. If it was already there,
    /// no server request is made. Either way, a downloaded scan is checked for metadata and moved
    /// to the descriptor's org unit if needed.
    /// </summary>
    public async Task<bool> DownloadScan(ScanDescriptor descriptor, CancellationToken cancellationToken, Action<double> progress = null)
    {
        bool downloaded;

        using (var ms = new MemoryStream())
        {
            downloaded = await m_localStorage.ReadScanRawDataAsync(descriptor.ScanIdentity, ms).ConfigureAwait(false);
            if (!downloaded)
            {
                // Starting at 2 allows up to three fetch attempts. After failures the checks 2>0,
                // 1>0 and 0>0 allow a second and third try and then stop. A successful call sets
                // the counter to 0, so the loop exits at once. Exceptions other than the two
                // caught kinds propagate.
                var retriesLeft = 2;
                do
                {
                    // Clears bytes left from a failed attempt so that a retry does not append to
                    // partial data.
                    ms.SetLength(0);
                    try
                    {
                        // The service progress callback reports a value and a status. Only the
                        // value is passed on to the caller's optional progress action.
                        downloaded = await m_rootClient.FetchScanRawDataAsync(descriptor.ScanIdentity, ms, (value, status) => progress?.Invoke(value), cancellationToken).ConfigureAwait(false);
                        retriesLeft = 0;
                    }
                    catch (ApiCallFailedException ex)
                    {
                        log.Warning(ex, string.Format(StringTable.Resolve(1922817236), descriptor.ScanIdentity, descriptor.OwnerOrgUnit));
                    }
                    catch (IOException ex)
                    {
                        log.Warning(ex, StringTable.Resolve(1922817916));
                        // On a disk-full error, old scans are deleted before the next attempt,
                        // which gives the retry room to write.
                        HandleStorageFull(ex);
                    }
                }
                while (retriesLeft-- > 0);

                if (downloaded)
                {
                    // A scan new to this machine has no metadata entry yet, so one is created
                    // under the descriptor's org unit before the raw data is written.
                    if (m_localStorage.GetScanMetadata(descriptor.ScanIdentity) == null)
                    {
                        ms.Position = 0;
                        // leaveOpen is true so that disposing the reader does not close the memory
                        // stream, which is rewound and written to storage next. The record read
                        // here is not kept.
                        using (var reader = new BinaryReader(ms, Encoding.Default, true))
                            RecordSerializer.ReadRecordOptional(reader, null);
                        m_localStorage.CreateScan(descriptor.ScanIdentity, descriptor.OwnerOrgUnit, false);
                    }

                    ms.Position = 0;
                    await m_localStorage.WriteScanRawDataAsync(descriptor.ScanIdentity, ms).ConfigureAwait(false);
                }
            }
        }

        if (downloaded)
        {
            var metadata = m_localStorage.GetScanMetadata(descriptor.ScanIdentity);
            // Returns false if the scan still has no metadata after a successful download.
            if (metadata == null)
            {
                log.Warning(string.Format(StringTable.Resolve(1922817884), descriptor.ScanIdentity));
                return false;
            }

            // Moves a local copy whose stored org unit differs from the descriptor's, so the scan
            // ends up where the server says it belongs.
            if (metadata.GetOrgUnitCode() != descriptor.OwnerOrgUnit)
            {
                log.Info(string.Format(StringTable.Resolve(1922817936), descriptor.ScanIdentity, metadata.GetOrgUnitCode(), descriptor.OwnerOrgUnit));
                m_localStorage.MoveScan(descriptor.ScanIdentity, descriptor.OwnerOrgUnit);
            }

            // Reports completion as 1, including when the data came from local storage and no
            // download progress was reported.
            progress?.Invoke(1);
        }

        return downloaded;
    }

    /// <summary>
    /// Returns null when the scan is not stored locally. Otherwise it returns the local record
    /// paired with the server status, after deleting or moving the local copy when the server says
    /// so. Any exception in the try block, including the NotSupportedException thrown for an
    /// unlisted status, yields the local record with Unknown.
    /// </summary>
    public async Task<Tuple<ScanRecord, ScanServerStatus>> GetScanMetadataAsync(ScanIdentity identity, CancellationToken cancellationToken)
    {
        var scanMeta = m_localStorage.GetScanMetadata(identity);
        if (scanMeta == null)
            return null;

        try
        {
            var status = await m_rootClient.GetScanServerStatusAsync(identity, scanMeta.GetOrgUnitCode(), cancellationToken).ConfigureAwait(false);

            switch (status)
            {
                case ScanServerStatus.Deleted:
                case ScanServerStatus.Renamed:
                    log.Info(string.Format("Deleting from local repository scan {0} - current server status is {1}", identity, status));
                    m_localStorage.DeleteScan(identity, false);
                    return new Tuple<ScanRecord, ScanServerStatus>(null, status);

                // For a moved scan, the person's server scan list is searched for the scan to
                // learn its new org unit. If found, the local copy is moved and reported as Ok. If
                // not found, it is deleted.
                case ScanServerStatus.Moved:
                    var serverDescriptors = await m_rootClient.GetScansOwnedByPersonAsync(identity.PersonIdentity, cancellationToken).ConfigureAwait(false);
                    var serverDescriptor = serverDescriptors.FirstOrDefault(a => a.ScanIdentity == identity);
                    if (serverDescriptor != null)
                    {
                        log.Info(string.Format("Moving from local repository scan {0} to new orgUnit {1}", identity, serverDescriptor.OwnerOrgUnit));
                        m_localStorage.MoveScan(identity, serverDescriptor.OwnerOrgUnit);
                        // Reloads the metadata because the move changes its stored org unit.
                        scanMeta = m_localStorage.GetScanMetadata(identity);
                        return new Tuple<ScanRecord, ScanServerStatus>(scanMeta, ScanServerStatus.Ok);
                    }
                    log.Info(string.Format("Deleting from local repository scan {0} - scan was not found on server", identity));
                    m_localStorage.DeleteScan(identity, false);
                    return new Tuple<ScanRecord, ScanServerStatus>(null, status);

                case ScanServerStatus.Unknown:
                case ScanServerStatus.NoRawData:
                case ScanServerStatus.Ok:
                    return new Tuple<ScanRecord, ScanServerStatus>(scanMeta, status);

                default:
                    throw new NotSupportedException();
            }
        }
        catch (Exception ex)
        {
            log.Warning(ex, string.Format("Error fetching metadata of scan {0}", identity));
            return new Tuple<ScanRecord, ScanServerStatus>(scanMeta, ScanServerStatus.Unknown);
        }
    }

    /// <summary>
    /// Returns a rewound stream over the locally stored raw data, or null when the scan is not
    /// stored locally. The caller must dispose the stream.
    /// </summary>
    public async Task<Stream> OpenScanStream(ScanIdentity identity)
    {
        var ms = new MemoryStream();
        if (await m_localStorage.ReadScanRawDataAsync(identity, ms).ConfigureAwait(false))
        {
            ms.Position = 0;
            return ms;
        }

        return null;
    }

    /// <summary>
    /// Only the default ReportKind is accepted. The report is saved locally first, and a failed
    /// local save returns false without contacting the server. A null data array removes the
    /// current user's local report for that revision instead of adding one. Abort and cancellation
    /// exceptions are logged and give false, while other exceptions propagate.
    /// </summary>
    public async Task<bool> UploadReport(ScanIdentity identity, ReportKind kind, int revision, byte[] data)
    {
        if (kind != default(ReportKind))
            throw new NotSupportedException(string.Format(StringTable.Resolve(1922768985), kind));

        if (!SaveReportLocally(identity, kind, revision, data))
            return false;

        try
        {
            return await m_rootClient.UploadReportAsync(identity, data, CancellationToken.None).ConfigureAwait(false);
        }
        catch (AbortException ex)
        {
            log.Warning(ex, string.Format(StringTable.Resolve(1922769114), identity, kind, revision));
            return false;
        }
        catch (OperationCanceledException ex)
        {
            log.Warning(ex, string.Format(StringTable.Resolve(1922769114), identity, kind, revision));
            return false;
        }
    }

    public async Task<BinaryPayload> GetReport(ScanIdentity identity, ReportKind kind, int revision)
    {
        if (kind != default(ReportKind))
            throw new NotSupportedException(string.Format(StringTable.Resolve(1922768985), kind));

        // The flag starts set and is cleared only after the server returns data. An abort or
        // cancellation therefore leaves it set, and the report is then read from local storage.
        var payload = default(BinaryPayload);
        payload.SetIsFlagged(true);

        try
        {
            var data = await m_rootClient.DownloadReportAsync(identity, CancellationToken.None).ConfigureAwait(false);
            payload.SetPayloadBytes(data);
            payload.SetIsFlagged(false);
        }
        catch (AbortException ex)
        {
            log.Warning(ex, string.Format(StringTable.Resolve(1922769073), identity, kind, revision));
        }
        catch (OperationCanceledException ex)
        {
            log.Warning(ex, string.Format(StringTable.Resolve(1922769073), identity, kind, revision));
        }

        // A flagged payload gets the newest local copy, or null if there is none. A successful
        // download is cached locally so that it can serve later failed requests.
        if (payload.GetIsFlagged())
            payload.SetPayloadBytes(ReadReportLocally(identity, kind, revision));
        else
            SaveReportLocally(identity, kind, revision, payload.GetPayloadBytes());

        return payload;
    }

    public async Task<MadrsScores> GetMADRSDataAsync(ScanIdentity identity)
    {
        // The survey is downloaded only when it is missing locally, then read again from local
        // storage. The result is null when the scan is not stored locally or the server has no
        // MADRS data.
        var customData = m_localStorage.GetSurvey(identity, CustomSurveyKind.Madrs);
        if (customData == null)
            await DownloadCustomDataToLocalRepositoryAsync(identity).ConfigureAwait(false);

        customData = m_localStorage.GetSurvey(identity, CustomSurveyKind.Madrs);

        return customData == null ? null : wrap(customData);
    }

    private async Task DownloadCustomDataToLocalRepositoryAsync(ScanIdentity scanIdentity)
    {
        // Survey answers are stored only for scans that already have local metadata.
        if (m_localStorage.GetScanMetadata(scanIdentity) == null)
            return;

        var customData = await m_rootClient.GetCustomSurveyDataAsync(scanIdentity, CancellationToken.None).ConfigureAwait(false);
        if (customData != null)
            try
            {
                // Surveys are passed to storage in ascending AnsweredAt order, oldest first.
                AsyncEnumerableExtensions.ForEachPrevious(customData.OrderBy(a => a.AnsweredAt), m_localStorage.AddSurvey);
            }
            catch (InvalidOperationException ex)
            {
                log.Warning(ex, "More than 2 different madrs questionnaires has been downloaded for a single scan");
            }
    }

    /// <summary>
    /// Builds scores by matching each MadrsQuestion name to an answer key. Questions with no
    /// matching answer or an unparsable value are left unset.
    /// </summary>
    private static MadrsScores wrap(CustomSurveyData a)
    {
        var result = new MadrsScores();

        foreach (MadrsQuestion q in Enum.GetValues(typeof(MadrsQuestion)))
        {
            // Casting to a nullable pair makes FirstOrDefault return null when nothing matches,
            // instead of a default pair with a null key.
            var v = a.Answers.Cast<KeyValuePair<string, string>?>().FirstOrDefault(b => b.Value.Key == q.ToString());
            if (v != null)
            {
                int val;
                // NumberStyles.None accepts only plain digits, so "4" sets the score while " 4",
                // "-1" or "+4" are skipped.
                if (int.TryParse(v.Value.Value, NumberStyles.None, CultureInfo.InvariantCulture,
                    out val))
                    result[q] = val;
            }
        }

        return result;
    }

    /// <summary>
    /// Stores the data as a comment for the revision, attributed to the logged-in user at the
    /// current time, or deletes that user's comments for the revision when data is null. Blocks on
    /// the async add. Any failure is logged and returns false.
    /// </summary>
    private bool SaveReportLocally(ScanIdentity identity, ReportKind kind, int revision, byte[] data)
    {
        try
        {
            if (data != null)
            {
                var revisionInfo = new ReportPageComment(revision, m_authentication.UserLogin, m_authentication.UserDisplayName, DateTimeOffset.Now);
                using (var stream = new MemoryStream(data))
                    m_localStorage.AddCommentAsync(identity, kind, revisionInfo, stream, true).Wait();
            }
            else
                m_localStorage.DeleteCommentsForPageByAuthor(identity, kind, revision, m_authentication.UserLogin);

            return true;
        }
        catch (Exception ex)
        {
            log.Warning(ex, string.Format(StringTable.Resolve(1922769773), identity, kind, revision));
            return false;
        }
    }

    private byte[] ReadReportLocally(ScanIdentity identity, ReportKind kind, int revision)
    {
        try
        {
            // Takes the comment on the page equal to the requested revision with the newest
            // timestamp. With no such comment, the result is null.
            var latest = m_localStorage.EnumerateCommentsForReport(identity, kind)
                .Where(a => a.GetPage() == revision)
                .OrderByDescending(a => a.GetTimestamp())
                .FirstOrDefault();
            if (latest == null)
                return null;

            using (var ms = new MemoryStream())
            {
                // Blocks on the async read. Null is returned when the drawing cannot be read or an
                // exception occurs.
                if (m_localStorage.ReadCommentDrawingAsync(identity, kind, latest, ms).Result)
                    return ms.ToArray();
            }
        }
        catch (Exception ex)
        {
            log.Warning(ex, string.Format(StringTable.Resolve(1922769816), identity, kind, revision));
        }

        return null;
    }

    public Task<bool> SendReportByEmailAsync(ScanIdentity identity, string recipient, string subject, string message, byte[] attachment, string fileName)
    {
        return m_rootClient.SendReportByEmailAsync(identity, recipient, subject, message, attachment, fileName, CancellationToken.None);
    }

    public Task<String> GetScanNote(ScanIdentity identity)
    {
        return m_rootClient.GetScanNoteAsync(identity, CancellationToken.None);
    }

    private void HandleStorageFull(IOException ex)
    {
        // Masking keeps the Win32 code carried in the HResult. For example, 0x80070070 & 0xFFFF
        // gives 0x70, which is 112 and matches ErrorDiskFull.
        var errorCode = ex.HResult & 0xFFFF;
        if (errorCode == ErrorHandleDiskFull
            || errorCode == ErrorDiskFull)
        {
            // Frees space by deleting 20 old scans, so the retry in DownloadScan can write.
            m_localStorage.DeleteOldestScans(20);
        }
    }

    public Task<ScansAccessibilityData> GetScanAccessibility(ScanIdentity identity)
    {
        return m_rootClient.GetScanAccessibilityAsync(identity, CancellationToken.None);
    }

    /// <summary>
    /// Local copies change only if the server accepts the change. Archiving deletes all of the
    /// person's local scans within the org unit filter, while unarchiving deletes only this scan.
    /// </summary>
    public async Task<bool> SetScanArchived(ScanIdentity identity, bool isArchived)
    {
        if (!await m_rootClient.SetScanArchivedAsync(identity, isArchived, CancellationToken.None).ConfigureAwait(false))
            return false;

        await DeleteRelatedScansLocallyAsync(identity, isArchived).ConfigureAwait(false);
        return true;
    }

    private async Task DeleteRelatedScansLocallyAsync(ScanIdentity identity, bool all)
    {
        var ids = await GetRelatedScansAsync(identity, all).ConfigureAwait(false);
        AsyncEnumerableExtensions.ForEachPrevious(ids, a => m_localStorage.DeleteScan(a, false));
    }

    /// <summary>
    /// After a successful server rename, the flag chooses whether every local scan of the person or
    /// only this one is renamed locally.
    /// </summary>
    public async Task<bool> RenamePersonInLibraryAsync(ScanIdentity identity, PersonIdentity pid, bool allScans)
    {
        if (!await m_rootClient.RenamePersonInLibraryAsync(identity, pid, allScans, CancellationToken.None).ConfigureAwait(false))
            return false;

        await RenamePersonLocallyAsync(identity, pid, allScans).ConfigureAwait(false);
        return true;
    }

    private async Task RenamePersonLocallyAsync(ScanIdentity identity, PersonIdentity pid, bool allScans)
    {
        var ids = await GetRelatedScansAsync(identity, allScans).ConfigureAwait(false);
        AsyncEnumerableExtensions.ForEachPrevious(ids, a => m_localStorage.RenamePerson(a, pid));
    }

    /// <summary>
    /// After a successful server call, setting access moves all of the person's local scans to the
    /// org unit. Clearing it moves only this scan.
    /// </summary>
    public async Task<bool> SetScanOrgUnitAccess(ScanIdentity identity, OrgUnitCode orgUnitCode, bool set)
    {
        if (!await m_rootClient.AssignScanToOrgUnitAsync(identity, orgUnitCode, set, CancellationToken.None).ConfigureAwait(false))
            return false;

        await MoveRelatedScansLocallyAsync(identity, orgUnitCode, set).ConfigureAwait(false);
        return true;
    }

    private async Task MoveRelatedScansLocallyAsync(ScanIdentity identity, OrgUnitCode orgUnitCode, bool set)
    {
        var ids = await GetRelatedScansAsync(identity, set).ConfigureAwait(false);
        AsyncEnumerableExtensions.ForEachPrevious(ids, a => m_localStorage.MoveScan(a, orgUnitCode));
    }

    /// <summary>
    /// With all false, the result is just the given identity. Otherwise it is every local scan of
    /// the same person within the user's org unit filter, or within all org units when there is no
    /// filter. The list is built before callers delete, rename or move any entry.
    /// </summary>
    private async Task<IEnumerable<ScanIdentity>> GetRelatedScansAsync(ScanIdentity identity, bool all)
    {
        if (!all)
            return Enumerable.Repeat(identity, 1);

        await m_UserClient.GetCurrentUser(CancellationToken.None).ConfigureAwait(false);
        var orgUnitCodeFilter = await GetMyOrgUnitFilter().ConfigureAwait(false) ?? OrgUnitCodeFilter.All;
        return m_localStorage.EnumeratePersonScans(identity.PersonIdentity, orgUnitCodeFilter).Select(a => a.GetScanIdentity()).ToList();
    }

    /// <summary>
    /// Returns null when there is no current user or the user has no accessible org units. Callers
    /// then fall back to their own filter.
    /// </summary>
    private async Task<OrgUnitCodeFilter> GetMyOrgUnitFilter()
    {
        var me = await m_UserClient.GetCurrentUser(CancellationToken.None).ConfigureAwait(false);
        return me != null && ArrayUtil.IsNotEmpty(me.AccessibleOrgUnits)
            ? new OrgUnitCodeFilter(me.AccessibleOrgUnits.Select(a => a.Code.ToString()))
            : null;
    }

    /// <summary>
    /// Passes the text straight to the server, which resolves it into an org unit code.
    /// </summary>
    public Task<OrgUnitCode> GetOrgUnitCode(string orgUnitLine)
    {
        return m_rootClient.ResolveOrgUnitCodeAsync(orgUnitLine, CancellationToken.None);
    }
}
