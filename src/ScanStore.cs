/*
 * Stores scans, their encrypted payloads, report files, page comments with drawings, and surveys
 * under one root directory. Metadata lives in an embedded LiteDB database, and each payload lives
 * in a separate AES-encrypted file whose relative path and IV are kept in the records. Every
 * public operation opens its own ScanDatabase, works inside one transaction and disposes both
 * before returning, so calls share only the files on disk. Writes encrypt the incoming stream into
 * a fresh temp file first, point the record at it, commit, and only then delete the replaced file;
 * on failure the temp file is removed instead. Deletes likewise commit the record change before
 * removing files, and reads decrypt only after the transaction is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using LiteDB;
using Gallabex.Authentication;
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;
using Gallabex.Storage;

public sealed class ScanStore : IScansStorage
{
    static readonly Logger LogMe = new Logger(StringTable.Resolve(1922789750));

    /// <summary>
    /// Base directory against which GetAbsoluteFilePath resolves every stored relative path,
    /// including the database and key path.
    /// </summary>
    readonly string rootDirectory;
    /// <summary>
    /// May be null; CurrentUser then yields null, and that null is what gets logged and written to
    /// ProducedBy or LoadedBy.
    /// </summary>
    readonly IAuthenticationContext authenticationContext;

    public ScanStore(string rootDir, IAuthenticationContext userContext = null)
    {
        rootDirectory = rootDir;
        authenticationContext = userContext;
    }

    public IEnumerable<global::ScanRecord> EnumerateAllScans()
    {
        using (var db = CreateDb())
        using (var t = db.BeginTrans())
        {
            // ToArray reads every record while the database is open; the Select that projects them
            // to the public record type runs lazily over that array after disposal.
            return db.Scans().FindAll().ToArray().Select(ToScanMetadata);
        }
    }

    public IEnumerable<global::ScanRecord> EnumeratePersonScans(OrgUnitCode orgUnit, PersonIdentity person)
    {
        // The whole predicate goes to LiteDB as an expression, so both the org unit and the person
        // are matched inside the query.
        return FindMatchingRecords(r => r.OwnerOrgUnit == orgUnit && r.PersonIdentity == person).Select(ToScanMetadata);
    }

    public IEnumerable<global::ScanRecord> EnumeratePersonScans(PersonIdentity person, OrgUnitCodeFilter ou)
    {
        // Only the person match runs in the query; the org unit filter is applied in memory to the
        // returned array.
        return FindMatchingRecords(r => r.PersonIdentity == person)
            .Where(r => ou.Test(r.OwnerOrgUnit))
            .Select(ToScanMetadata);
    }

    public void CreateScan(ScanIdentity identity, OrgUnitCode ownerOrgUnit, bool produced)
    {
        LogMe.Info(string.Format(StringTable.Resolve(1922789731), identity, ownerOrgUnit, produced, CurrentUser));
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            // Calling again with the same identity and owner does nothing, while a different owner
            // throws InvalidOperationException and leaves the stored record untouched.
            var existingEntry = db.FindScan(identity, ensureEntryExists: false);
            if (existingEntry != null)
            {
                if (existingEntry.OwnerOrgUnit == ownerOrgUnit)
                {
                    LogMe.Info("The scan record already exists.");
                    return;
                }
                else
                {
                    LogMe.Warning("The scan record already exists, but has a different owner unit, and so cannot be recreated.");
                    throw new InvalidOperationException("The scan record already exists, but has a different owner unit, and so cannot be recreated.");
                }
            }

            var entry = new ScanRecord(identity, ownerOrgUnit);
            // produced selects which stamp pair is set: true gives ProducedAt = now and clears
            // LoadedAt and LoadedBy, false does the reverse.
            SetProduced(entry, produced);
            // Setting the access time at creation lets a scan that was never read still sort into
            // DeleteOldestScans by when it was created.
            entry.LastTimeAccessedAt = DateTime.Now;

            db.Scans().Insert(entry);
            t.Commit();
        }
    }

    public global::ScanRecord GetScanMetadata(ScanIdentity identity)
    {
        using (var db = CreateDb())
        using (var t = db.BeginTrans())
        {
            // Returns null rather than throwing when no record has this identity.
            var entry = db.FindScan(identity, ensureEntryExists: false);
            if (entry != null)
            {
                return ToScanMetadata(entry);
            }

            return null;
        }
    }

    public void DeleteScan(ScanIdentity scan, bool deleteReports = false)
    {
        ScanRecord entry;
        List<ReportDataRecord> oldReportRecords = null;
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            // A missing scan is a no-op, and nothing is deleted from disk.
            entry = db.FindScan(scan, ensureEntryExists: false);
            if (entry == null)
            {
                return;
            }

            LogMe.Info($"Deleting scan {scan} by user {CurrentUser}");
            db.Scans().Delete(entry.Id);

            // Report records are found through the indexed ScanIdentity field. ToList captures
            // them before the Delete so their file references survive the removal.
            if (deleteReports)
            {
                oldReportRecords = db.ReportData().Find(report => report.ScanIdentity == scan).ToList();
                db.ReportData().Delete(report => report.ScanIdentity == scan);
            }

            t.Commit();
        }

        // Files are removed only after commit, so a failed transaction leaves every referenced
        // file in place; entry and the report list are in-memory copies that stay usable after the
        // database is closed.
        AsyncEnumerableExtensions.ForEachPrevious(entry.EnumerateDrawings(), DeleteRawData);
        if (oldReportRecords != null)
        {
            AsyncEnumerableExtensions.ForEachPrevious(oldReportRecords.Select(repRec => repRec.Data), DeleteRawData);
        }
    }

    public void DeleteOldestScans(int count)
    {
        LogMe.Info(StringTable.Resolve(1922789395), new object[] { count, CurrentUser });
        var rawData = new List<StoredFile>();
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            // Oldest means smallest LastTimeAccessedAt, which creation, raw data writes and raw
            // data reads refresh. ToList materializes the chosen records before any deletion. For
            // example, count 2 with scans last accessed at 9:00, 10:00 and 11:00 removes the first
            // two; a count of zero or less removes none.
            var recordsToDelete = db.Scans().FindAll().OrderBy(s => s.LastTimeAccessedAt).Take(count).ToList();
            foreach (var r in recordsToDelete)
            {
                var scanToDelete = r.ToScanIdentity();

                rawData.AddRange(r.EnumerateDrawings());

                var oldReportRecords = db.ReportData().Find(report => report.ScanIdentity == scanToDelete);
                // AddRange enumerates the report query here, before the Delete below, so their
                // files are captured while the records still exist.
                rawData.AddRange(oldReportRecords.Select(rep => rep.Data));

                db.Scans().Delete(r.Id);
                db.ReportData().Delete(report => report.ScanIdentity == scanToDelete);
            }

            t.Commit();
        }

        // Collected files are deleted only after the single commit that covers every removed
        // record.
        rawData.ForEach(DeleteRawData);
    }

    /// <summary>
    /// The public ScanRecord is reached through global:: because the nested ScanRecord type shadows
    /// that name inside this class.
    /// </summary>
    static global::ScanRecord ToScanMetadata(ScanRecord entry)
    {
        var scanState = new ScanDateRange(entry.ProducedAt, entry.ProducedBy, entry.LoadedAt, entry.LoadedBy);
        return new global::ScanRecord(entry.ToScanIdentity(), entry.OwnerOrgUnit, scanState, entry.LastTimeAccessedAt);
    }

    public void MoveScan(ScanIdentity identity, OrgUnitCode newOrgUnit)
    {
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            // Only the owner changes; a missing scan is ignored, and LastTimeAccessedAt is left as
            // it was.
            var entry = db.FindScan(identity, ensureEntryExists: false);
            if (entry == null)
            {
                return;
            }

            entry.OwnerOrgUnit = newOrgUnit;
            db.Scans().Update(entry);

            t.Commit();
        }
    }

    public void RenamePerson(ScanIdentity identity, PersonIdentity newName)
    {
        // The same person means the identity, and so the record key, would not change.
        if (identity.PersonIdentity == newName)
        {
            return;
        }

        var replacedFiles = new List<StoredFile>();
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            var entry = db.FindScan(identity, ensureEntryExists: false);
            if (entry == null)
            {
                return;
            }

            // The record key is computed from the identity, so a rename cannot update in place:
            // the old key is deleted and the record is reinserted under the new one, keeping
            // CapturedAt.
            db.Scans().Delete(entry.Id);

            var newIdentity = new ScanIdentity(newName, identity.CapturedAt);
            entry.PersonIdentity = newIdentity.PersonIdentity;
            entry.Id = ScanRecord.ComputeId(newIdentity);

            // A scan already stored under the new identity is replaced in this same transaction,
            // as DeleteScan without deleteReports would: only that scan's own files go, after
            // commit. Report records keep the ScanIdentity they were stored with.
            var existingScan = db.Scans().FindById(entry.Id);
            if (existingScan != null)
            {
                db.Scans().Delete(existingScan.Id);
                replacedFiles.AddRange(existingScan.EnumerateDrawings());
            }

            db.Scans().Insert(entry);
            t.Commit();
        }

        replacedFiles.ForEach(DeleteRawData);
    }

    public async Task WriteScanRawDataAsync(ScanIdentity identity, Stream data)
    {
        LogMe.Info(StringTable.Resolve(1922789019), new object[] { identity, CurrentUser });
        // The payload is written to a new file before the database is opened, so the transaction
        // only swaps a reference.
        var tempFile = CreateTempFile();
        StoredFile prevData;
        try
        {
            await CopyToFileAsync(data, tempFile).ConfigureAwait(false);
            using (var db = CreateDb())
            using (var t = db.BeginUnitOfWork())
            {
                // ensureEntryExists makes a missing scan throw InvalidOperationException, and the
                // catch then deletes the temp file.
                var entry = db.FindScan(identity, ensureEntryExists: true);
                prevData = entry.RawData;
                entry.RawData = tempFile;
                entry.LastTimeAccessedAt = DateTime.Now;
                db.Scans().Update(entry);
                t.Commit();
            }
        }
        catch
        {
            DeleteRawData(tempFile);
            throw;
        }

        // The previous payload is null on a first write, which DeleteRawData skips; otherwise it
        // is deleted only once the new reference is committed.
        DeleteRawData(prevData);
    }

    public async Task<bool> ReadScanRawDataAsync(ScanIdentity identity, Stream output)
    {
        LogMe.Info(StringTable.Resolve(1922789313), new object[] { identity, CurrentUser });
        StoredFile data;
        // Opened as a writable unit of work because a successful read also refreshes
        // LastTimeAccessedAt.
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            var entry = db.FindScan(identity, ensureEntryExists: false);
            if (entry == null)
            {
                LogMe.Info(StringTable.Resolve(1922788877));
                return false;
            }

            data = entry.RawData;
            // HasContent needs both a path and a non-empty IV, so a record with no payload, or one
            // whose temp file never got an IV, reads as absent.
            if (data?.HasContent != true)
            {
                LogMe.Info(StringTable.Resolve(1922788983));
                return false;
            }

            entry.LastTimeAccessedAt = DateTime.Now;
            db.Scans().Update(entry);
            t.Commit();
        }

        // Decryption runs after the transaction closes, and a file missing from disk also yields
        // false.
        return await CopyFromFileAsync(data, output).ConfigureAwait(false);
    }

    public async Task AddReportDataAsync(ScanIdentity identity, ReportKind kind, ReportFormat format, Language language, Stream data)
    {
        LogMe.Info(string.Format(StringTable.Resolve(1922788540), identity, kind, format, language));
        var tempFile = CreateTempFile();
        StoredFile prevData;
        try
        {
            await CopyToFileAsync(data, tempFile).ConfigureAwait(false);
            using (var db = CreateDb())
            using (var t = db.BeginUnitOfWork())
            {
                // Report data is keyed by scan, kind, format and language together, so writing the
                // same four again replaces the stored file; no scan record has to exist. A new
                // record is inserted empty and then filled by the Update below in the same
                // transaction.
                var entry = db.FindReportData(identity, kind, format, language, ensureEntryExists: false);
                if (entry == null)
                {
                    entry = new ReportDataRecord(identity, kind, format, language);
                    db.ReportData().Insert(entry);
                }

                prevData = entry.Data;
                entry.Data = tempFile;
                db.ReportData().Update(entry);
                t.Commit();
            }
        }
        catch
        {
            DeleteRawData(tempFile);
            throw;
        }

        DeleteRawData(prevData);
    }

    public async Task<bool> ReadReportDataAsync(ScanIdentity identity, ReportKind kind, ReportFormat format, Language language, Stream output)
    {
        LogMe.Info(string.Format(StringTable.Resolve(1922789310), identity, kind, format, language));
        StoredFile data;
        using (var db = CreateDb())
        using (var t = db.BeginTrans())
        {
            var entry = db.FindReportData(identity, kind, format, language, ensureEntryExists: false);
            if (entry == null)
            {
                LogMe.Info("Report record not found");
                return false;
            }

            data = entry.Data;
            if (data?.HasContent != true)
            {
                LogMe.Info(StringTable.Resolve(1922789344));
                return false;
            }
        }

        return await CopyFromFileAsync(data, output).ConfigureAwait(false);
    }

    public void DeleteReportData(ScanIdentity identity, ReportKind kind, ReportFormat format, Language language)
    {
        LogMe.Info($"Deleting report data: scan={identity} kind={kind} format={format} language={language}");
        StoredFile data;
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            // A missing record is a no-op.
            var report = db.FindReportData(identity, kind, format, language, ensureEntryExists: false);
            if (report == null)
            {
                LogMe.Info("Report record not found");
                return;
            }

            data = report.Data;
            db.ReportData().Delete(report.Id);
            t.Commit();
        }

        // The file is deleted only after commit; DeleteRawData ignores a record that never had a
        // file.
        DeleteRawData(data);
    }

    public IEnumerable<ReportPageComment> EnumerateCommentsForReport(ScanIdentity identity, ReportKind kind)
    {
        using (var db = CreateDb())
        using (var t = db.BeginTrans())
        {
            var comments = db.FindScan(identity, ensureEntryExists: false)?.Comments;
            if (comments == null)
            {
                return Enumerable.Empty<ReportPageComment>();
            }

            // Null list entries are skipped by c?.Report. The projection is evaluated lazily over
            // the entry's in-memory list after the database is disposed.
            return comments
                .Where(c => c?.Report == kind)
                .Select(c => new ReportPageComment(c.Page, c.AuthorLogin, c.AuthorName, c.CreatedAt));
        }
    }

    public async Task AddCommentAsync(ScanIdentity identity, ReportKind kind, ReportPageComment comment, Stream drawing, bool deleteOlderCommentsOfThisAuthor = false)
    {
        LogMe.Info(string.Format(StringTable.Resolve(1922788382), identity, kind, comment.GetPage(), comment.GetAuthorLogin(), comment.GetTimestamp(), CurrentUser));
        var tempFile = CreateTempFile();
        var prevDrawings = new List<StoredFile>();
        try
        {
            await CopyToFileAsync(drawing, tempFile).ConfigureAwait(false);
            using (var db = CreateDb())
            using (var t = db.BeginTrans())
            {
                var entry = db.FindScan(identity, ensureEntryExists: true);
                // A comment is identified by kind, page, author login and timestamp together. A
                // match has its drawing and author name replaced; otherwise a new comment is
                // appended.
                var c = entry.FindComment(kind, comment);
                if (c == null)
                {
                    c = new ReportComment
                    {
                        Report = kind,
                        Page = comment.GetPage(),
                        AuthorLogin = comment.GetAuthorLogin(),
                        CreatedAt = comment.GetTimestamp()
                    };
                    entry.GetOrCreateComments().Add(c);
                }

                // For a new comment, Drawing is null here, and DeleteRawData later skips it.
                prevDrawings.Add(c.Drawing);
                c.Drawing = tempFile;
                c.AuthorName = comment.GetAuthorName();

                // Comments is non-null here, since it either held the match or was just created.
                // Only strictly older timestamps from the same author on the same page go, so the
                // comment just written survives: with comments at 10:00 and 10:05, a new one at
                // 10:10 removes both, while one at 10:15 stays.
                if (deleteOlderCommentsOfThisAuthor)
                {
                    var olderComments = entry
                        .Comments
                        .Where(cmnt => cmnt.Report == kind && cmnt.Page == comment.GetPage() && cmnt.AuthorLogin == comment.GetAuthorLogin() && cmnt.CreatedAt < comment.GetTimestamp())
                        .ToList();

                    prevDrawings.AddRange(olderComments.Select(cmnt => cmnt.Drawing));
                    AsyncEnumerableExtensions.RemoveEach(entry.Comments, olderComments);
                }

                db.Scans().Update(entry);
                t.Commit();
            }
        }
        catch
        {
            DeleteRawData(tempFile);
            throw;
        }

        // The replaced drawing and the drawing of every removed comment are deleted only after
        // commit.
        prevDrawings.ForEach(DeleteRawData);
    }

    public void DeleteComment(ScanIdentity identity, ReportKind kind, ReportPageComment comment)
    {
        LogMe.Info(string.Format(StringTable.Resolve(1922789529), identity, kind, comment.GetPage(), comment.GetAuthorLogin(), comment.GetTimestamp(), CurrentUser));
        ReportComment c;
        StoredFile prevData;
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            var entry = db.FindScan(identity, ensureEntryExists: false);
            if (entry == null)
            {
                return;
            }

            // A missing scan or comment is a no-op; a found comment implies Comments is non-null
            // for the Remove below.
            c = entry.FindComment(kind, comment);
            if (c == null)
            {
                return;
            }

            prevData = c.Drawing;

            entry.Comments.Remove(c);
            db.Scans().Update(entry);
            t.Commit();
        }

        DeleteRawData(prevData);
    }

    public void DeleteCommentsForPageByAuthor(ScanIdentity identity, ReportKind kind, int pageidx, string authorLogin)
    {
        LogMe.Info(string.Format(StringTable.Resolve(1922790197), identity, kind, pageidx, authorLogin, CurrentUser));
        ScanRecord entry;
        List<ReportComment> deletedComments;
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            entry = db.FindScan(identity, ensureEntryExists: false);
            if (entry == null)
            {
                return;
            }

            // Unlike DeleteComment, this matches every timestamp, so all of the author's comments
            // on that page of that report are removed.
            deletedComments = entry.Comments?.Where(c => c.Report == kind && c.Page == pageidx && c.AuthorLogin == authorLogin).ToList();
            // When nothing matches, no update is written and no commit happens.
            if (deletedComments == null || deletedComments.Count == 0)
            {
                return;
            }

            AsyncEnumerableExtensions.RemoveEach(entry.Comments, deletedComments);
            db.Scans().Update(entry);
            t.Commit();
        }

        deletedComments.ForEach(c => DeleteRawData(c.Drawing));
    }

    public async Task<bool> ReadCommentDrawingAsync(ScanIdentity identity, ReportKind kind, ReportPageComment comment, Stream output)
    {
        StoredFile data;
        // Read-only, because comment drawings, unlike scan raw data, do not refresh
        // LastTimeAccessedAt.
        using (var db = CreateDb())
        using (var t = db.BeginTrans())
        {
            var entry = db.FindScan(identity, ensureEntryExists: false);
            if (entry == null)
            {
                return false;
            }

            var c = entry.FindComment(kind, comment);
            if (c == null)
            {
                return false;
            }

            data = c.Drawing;
            if (data?.HasContent != true)
            {
                return false;
            }
        }

        return await CopyFromFileAsync(data, output).ConfigureAwait(false);
    }

    public IEnumerable<CustomSurveyData> EnumerateSurveysForScan(ScanIdentity identity)
    {
        using (var db = CreateDb())
        using (var t = db.BeginTrans())
        {
            var entry = db.FindScan(identity, ensureEntryExists: false);
            if (entry?.Surveys == null)
            {
                return Enumerable.Empty<CustomSurveyData>();
            }

            // Each stored survey is paired with the requested identity; the projection runs lazily
            // over the in-memory list.
            return entry.Surveys.Select(e => ToCustomSurveyData(identity, e));
        }
    }

    public CustomSurveyData GetSurvey(ScanIdentity identity, CustomSurveyKind surveyKind)
    {
        using (var db = CreateDb())
        using (var t = db.BeginTrans())
        {
            var entry = db.FindScan(identity, ensureEntryExists: false);
            // Returns null when either the scan or a survey of this kind is missing.
            var storedSurvey = entry?.FindSurvey(surveyKind);
            if (storedSurvey == null)
            {
                return null;
            }

            return ToCustomSurveyData(identity, storedSurvey);
        }
    }

    public void AddSurvey(CustomSurveyData data)
    {
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            // The scan must exist, or InvalidOperationException is thrown. Removing every survey
            // of the same kind before adding keeps at most one per kind, which FindSurvey needs
            // because SingleOrDefault throws on two matches.
            var entry = db.FindScan(data.ScanIdentity, ensureEntryExists: true);
            entry.GetOrCreateSurveys().RemoveAll(s => s.Kind == data.CustomSurveyKind);
            var storedSurvey = ToStoredSurvey(data);
            entry.Surveys.Add(storedSurvey);
            db.Scans().Update(entry);
            t.Commit();
        }
    }

    public void DeleteSurvey(ScanIdentity identity, CustomSurveyKind surveyKind)
    {
        using (var db = CreateDb())
        using (var t = db.BeginUnitOfWork())
        {
            var entry = db.FindScan(identity, ensureEntryExists: false);
            // A missing scan or survey list changes nothing, and the commit then has nothing to
            // write.
            if (entry?.Surveys != null)
            {
                entry.Surveys.RemoveAll(s => s.Kind == surveyKind);
                db.Scans().Update(entry);
            }

            t.Commit();
        }
    }

    static CustomSurveyData ToCustomSurveyData(ScanIdentity identity, SurveyRecord survey)
    {
        var data = new CustomSurveyData
        {
            ScanIdentity = identity,
            CustomSurveyKind = survey.Kind,
        };

        // A stored survey without answers comes back with an empty list, never null.
        var answers = survey.Answers?.ToList();
        data.Answers = answers ?? new List<KeyValuePair<string, string>>();

        data.AnsweredAt = survey.AnsweredAt;
        return data;
    }

    static SurveyRecord ToStoredSurvey(CustomSurveyData data)
    {
        var survey = new SurveyRecord
        {
            Kind = data.CustomSurveyKind,
            AnsweredAt = data.AnsweredAt,
        };

        // Answers go through the indexer, so a repeated key keeps its last value: (q1, a) then
        // (q1, b) stores q1 = b. Null answers stay null and read back as an empty list.
        if (data.Answers != null)
        {
            survey.Answers = new Dictionary<string, string>();
            foreach (var answer in data.Answers)
            {
                survey.Answers[answer.Key] = answer.Value;
            }
        }

        return survey;
    }

    IReadOnlyList<ScanRecord> FindMatchingRecords(System.Linq.Expressions.Expression<Func<ScanRecord, bool>> predicate)
    {
        using (var db = CreateDb())
        using (var t = db.BeginTrans())
        {
            // Skip 0 and limit int.MaxValue return every match, and ToArray reads them before the
            // database is disposed.
            return db.Scans().Find(predicate, 0, int.MaxValue).ToArray();
        }
    }

    async Task CopyToFileAsync(Stream data, StoredFile output)
    {
        // output names the temp file CreateTempFile already made, and File.Create truncates it.
        var filePath = GetAbsoluteFilePath(output.FilePath);
        using (var fileStream = File.Create(filePath))
        using (var aes = Aes.Create())
        {
            aes.KeySize = 256;
            // The 32-byte AES-256 key comes from the file at the same resolved path that CreateDb
            // opens as the database. A null key aborts with IOException, and the caller's catch
            // then deletes the temp file.
            var key = KeyDescriptor.FromFile(GetAbsoluteFilePath(StringTable.Resolve(1922788598))).GetBytes(aes.KeySize / 8);
            if (key == null)
            {
                LogMe.Warning(StringTable.Resolve(1922788950));
                throw new IOException(StringTable.Resolve(1922789161));
            }

            aes.Key = key;
            // A fresh IV per file is stored on the StoredFile that the caller then puts into a
            // record, so decryption can recover it and HasContent becomes true.
            aes.GenerateIV();
            output.FileIV = aes.IV;

            // Disposing the CryptoStream flushes the final padded block before the file stream
            // closes.
            using (var encryptionStream = new CryptoStream(fileStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                await data.CopyToAsync(encryptionStream).ConfigureAwait(false);
            }
        }
    }

    async Task<bool> CopyFromFileAsync(StoredFile data, Stream output)
    {
        try
        {
            // Decryption uses the same key source together with the IV saved with the file.
            using (var file = File.OpenRead(GetAbsoluteFilePath(data.FilePath)))
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                var key = KeyDescriptor.FromFile(GetAbsoluteFilePath(StringTable.Resolve(1922788598))).GetBytes(aes.KeySize / 8);
                if (key == null)
                {
                    LogMe.Warning(StringTable.Resolve(1922788580));
                    throw new IOException(StringTable.Resolve(1922789161));
                }

                aes.Key = key;
                aes.IV = data.FileIV;

                using (var decryptionStream = new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    await decryptionStream.CopyToAsync(output).ConfigureAwait(false);
                }
            }
        }
        catch (FileNotFoundException exc)
        {
            LogMe.Warning(exc, StringTable.Resolve(1922789126));
            LogMe.Info(StringTable.Resolve(1922789215));
            return false;
        }
        catch (DirectoryNotFoundException exc)
        {
            LogMe.Warning(exc, StringTable.Resolve(1922789126));
            LogMe.Info(StringTable.Resolve(1922789215));
            return false;
        }

        return true;
    }

    StoredFile CreateTempFile()
    {
        string relativeFilePath = null;
        // Loops until FileMode.CreateNew creates a new empty file. An IOException while the file
        // now exists counts as a name collision and is retried with a new GUID; any other
        // IOException is rethrown.
        for (bool success = false; !success;)
        {
            relativeFilePath = CreateRandomFileRelativePath(Guid.NewGuid());
            try
            {
                var filePath = GetAbsoluteFilePath(relativeFilePath);
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                using (new FileStream(filePath, FileMode.CreateNew)) { }
                success = true;
            }
            catch (IOException)
            {
                if (!File.Exists(GetAbsoluteFilePath(relativeFilePath)))
                {
                    throw;
                }
            }
        }

        // The file starts empty with no IV, so HasContent stays false until a write sets one.
        return new StoredFile { FilePath = relativeFilePath };
    }

    void DeleteRawData(StoredFile data)
    {
        // Null references or empty paths are ignored, so callers may pass a record's absent file.
        var relativeFilePath = data?.FilePath;
        if (string.IsNullOrEmpty(relativeFilePath))
        {
            return;
        }

        var filePath = GetAbsoluteFilePath(relativeFilePath);
        try
        {
            // A failed delete is only logged and does not stop the directory cleanup below.
            File.Delete(filePath);
        }
        catch (Exception exc)
        {
            LogMe.Info(exc, StringTable.Resolve(1922790239) + relativeFilePath + StringTable.Resolve(1922799368));
        }

        // Removes the two-character bucket directory once its last entry is gone.
        var currentDirectory = Path.GetDirectoryName(filePath);
        try
        {
            if (Directory.Exists(currentDirectory) && Directory.GetFileSystemEntries(currentDirectory).Length == 0)
            {
                Directory.Delete(currentDirectory);
            }
        }
        catch
        {
            // not an error
        }
    }

    static string CreateRandomFileRelativePath(Guid guid)
    {
        // Splits the 32 hex digits into a two-character directory and a 30-character file name:
        // 3f2504e04f8941d39a0c0305e82c3301 becomes 3f and 2504e04f8941d39a0c0305e82c3301, joined
        // with the platform separator.
        var n = guid.ToString("N");
        return Path.Combine(n.Substring(0, 2), n.Substring(2));
    }

    /// <summary>
    /// Builds a new database object on each call, and every public operation disposes it before
    /// returning.
    /// </summary>
    ScanDatabase CreateDb() => new ScanDatabase(GetAbsoluteFilePath(StringTable.Resolve(1922788598)));

    string CurrentUser => authenticationContext?.UserLogin;

    void SetProduced(ScanRecord entry, bool produced)
    {
        // Produced and loaded stamps exclude each other: setting one pair clears the other.
        if (produced)
        {
            entry.ProducedAt = DateTime.Now;
            entry.ProducedBy = CurrentUser;
            entry.LoadedAt = null;
            entry.LoadedBy = null;
        }
        else
        {
            entry.LoadedAt = DateTime.Now;
            entry.LoadedBy = CurrentUser;
            entry.ProducedAt = null;
            entry.ProducedBy = null;
        }
    }

    /// <summary>
    /// Path.Combine returns the second argument unchanged when it is rooted;
    /// CreateRandomFileRelativePath keeps stored paths relative.
    /// </summary>
    string GetAbsoluteFilePath(string relativeFilePath) => Path.Combine(rootDirectory, relativeFilePath);

    /// <summary>
    /// Persisted scan document whose key is derived from person and capture time; raw data,
    /// comments and surveys are stored inline.
    /// </summary>
    sealed class ScanRecord
    {
        /// <summary>
        /// Parameterless constructor matching the factory registered in ScanDatabase's static
        /// constructor.
        /// </summary>
        public ScanRecord()
        {
        }

        public ScanRecord(ScanIdentity id, OrgUnitCode ownerOrgUnit)
        {
            Id = ComputeId(id);
            PersonIdentity = id.PersonIdentity;
            CapturedAt = id.CapturedAt;
            OwnerOrgUnit = ownerOrgUnit;
        }

        /// <summary>
        /// The key is computed by ComputeId rather than generated, so lookups by identity go
        /// straight to FindById.
        /// </summary>
        [BsonId(false)]
        public string Id { get; set; }

        [BsonField("ownerOrgUnit"), BsonIndex]
        public OrgUnitCode OwnerOrgUnit { get; set; }

        [BsonField("person"), BsonIndex]
        public PersonIdentity PersonIdentity { get; set; }

        public ScanIdentity ToScanIdentity()
        {
            return new ScanIdentity(PersonIdentity, CapturedAt);
        }

        [BsonField("capturedAt")]
        public DateTimeOffset CapturedAt { get; set; }

        [BsonField("producedAt")]
        public DateTime? ProducedAt { get; set; }

        [BsonField("producedBy")]
        public string ProducedBy { get; set; }

        [BsonField("loadedAt")]
        public DateTime? LoadedAt { get; set; }

        [BsonField("loadedBy")]
        public string LoadedBy { get; set; }

        [BsonField("rawData")]
        public StoredFile RawData { get; set; }

        /// <summary>
        /// Comments and Surveys have no BsonField attribute and may be null on stored documents;
        /// the GetOrCreate helpers add a list on first use.
        /// </summary>
        public List<ReportComment> Comments { get; set; }

        public List<ReportComment> GetOrCreateComments()
        {
            var c = Comments;
            if (c == null)
            {
                c = new List<ReportComment>();
                Comments = c;
            }

            return c;
        }

        public ReportComment FindComment(ReportKind kind, ReportPageComment comment)
        {
            // SingleOrDefault throws if two comments share kind, page, author and timestamp;
            // AddCommentAsync reuses a match instead of adding a second.
            return Comments?.SingleOrDefault(c => c.Report == kind && c.Page == comment.GetPage() && c.AuthorLogin == comment.GetAuthorLogin() && c.CreatedAt == comment.GetTimestamp());
        }

        public List<SurveyRecord> Surveys { get; set; }

        public List<SurveyRecord> GetOrCreateSurveys()
        {
            var container = Surveys;
            if (container == null)
            {
                container = new List<SurveyRecord>();
                Surveys = container;
            }

            return container;
        }

        public SurveyRecord FindSurvey(CustomSurveyKind kind)
        {
            var surveys = Surveys;
            return surveys?.SingleOrDefault(e => e.Kind == kind);
        }

        [BsonField("lastTimeAccessedAt")]
        public DateTime LastTimeAccessedAt { get; set; }

        public static string ComputeId(ScanIdentity id)
        {
            // RegisterMappings uses the same format string for ScanIdentity, so report records and
            // scan keys share one string form of an identity.
            return id.ToString(StringTable.Resolve(1922795172));
        }

        /// <summary>
        /// Yields raw data first, then each non-null comment drawing; report files live in their
        /// own collection and are not included.
        /// </summary>
        public IEnumerable<StoredFile> EnumerateDrawings()
        {
            if (RawData != null)
            {
                yield return RawData;
            }

            if (Comments != null)
            {
                foreach (var commentEntry in Comments)
                {
                    var drawing = commentEntry?.Drawing;
                    if (drawing != null)
                    {
                        yield return drawing;
                    }
                }
            }
        }
    }

    sealed class ReportComment
    {
        [BsonField("report")]
        public ReportKind Report { get; set; }

        [BsonField("page")]
        public int Page { get; set; }

        [BsonField("authorLogin")]
        public string AuthorLogin { get; set; }

        [BsonField("authorName")]
        public string AuthorName { get; set; }

        [BsonField("createdAt")]
        public DateTimeOffset CreatedAt { get; set; }

        [BsonField("drawing")]
        public StoredFile Drawing { get; set; }
    }

    /// <summary>
    /// Reference to an encrypted file: a path relative to the root directory plus the IV it was
    /// written with.
    /// </summary>
    sealed class StoredFile
    {
        [BsonField("filePath")]
        public string FilePath { get; set; }

        [BsonField("fileIV")]
        public byte[] FileIV { get; set; }

        public bool HasContent
        {
            get
            {
                return !string.IsNullOrEmpty(FilePath) && FileIV != null && FileIV.Length != 0;
            }
        }
    }

    sealed class ReportDataRecord
    {
        public ReportDataRecord()
        {
        }

        public ReportDataRecord(ScanIdentity id, ReportKind kind, ReportFormat format, Language lang)
        {
            Id = ComputeId(id, kind, format, lang);
            ScanIdentity = id;
            Kind = kind;
            Format = format;
            Language = lang;
        }

        public static string ComputeId(ScanIdentity id, ReportKind kind, ReportFormat format, Language lang)
        {
            // The key joins the four values' string forms with bars, e.g. scan S, kind K, format F
            // and language L give S|K|F|L.
            return string.Format("{0}|{1}|{2}|{3}", id, kind, format, lang);
        }

        [BsonId(false)]
        public string Id { get; set; }

        /// <summary>
        /// Indexed so that deleting a scan can find and remove its reports by this field.
        /// </summary>
        [BsonField("scan"), BsonIndex]
        public ScanIdentity ScanIdentity { get; set; }

        [BsonField("kind")]
        public ReportKind Kind { get; set; }

        [BsonField("format")]
        public ReportFormat Format { get; set; }

        [BsonField("language")]
        public Language Language { get; set; }

        [BsonField("data")]
        public StoredFile Data { get; set; }
    }

    sealed class SurveyRecord
    {
        [BsonField("kind")]
        public CustomSurveyKind Kind { get; set; }

        [BsonField("answers")]
        public Dictionary<string, string> Answers { get; set; }

        [BsonField("answeredAt")]
        public DateTimeOffset AnsweredAt { get; set; }
    }

    sealed class ScanDatabase : DatabaseBase
    {
        Lazy<LiteCollection<ScanRecord>> scans;
        Lazy<LiteCollection<ReportDataRecord>> reportData;

        /// <summary>
        /// Runs once per process, before the first ScanDatabase is built, and registers a factory
        /// for each persisted type.
        /// </summary>
        static ScanDatabase()
        {
            RegisterFactory(() => new StoredFile());
            RegisterFactory(() => new ReportDataRecord());
            RegisterFactory(() => new ReportComment());
            RegisterFactory(() => new List<ReportComment>());
            RegisterFactory(() => new SurveyRecord());
            RegisterFactory(() => new List<SurveyRecord>());
            RegisterFactory(() => new ScanRecord());
        }

        public ScanDatabase(string filePath) : base(filePath, true)
        {
            // Collections and their indexes are prepared lazily on first access, once per
            // instance, so a call that touches only scans never sets up the report collection.
            scans = new Lazy<LiteCollection<ScanRecord>>(SetupScans);
            reportData = new Lazy<LiteCollection<ReportDataRecord>>(SetupReportData);
        }

        public LiteCollection<ScanRecord> Scans() => scans.Value;

        LiteCollection<ScanRecord> SetupScans()
        {
            var collection = GetCollection<ScanRecord>(StringTable.Resolve(1922789095));
            collection.EnsureIndex(r => r.OwnerOrgUnit, false);
            collection.EnsureIndex(r => r.PersonIdentity, false);
            return collection;
        }

        public ScanRecord FindScan(ScanIdentity identity, bool ensureEntryExists)
        {
            // Looks up by the computed key. With ensureEntryExists false a missing record returns
            // null; otherwise it throws InvalidOperationException.
            var key = ScanRecord.ComputeId(identity);
            var entry = Scans().FindById(key);
            if (ensureEntryExists)
            {
                if (entry == null)
                {
                    LogMe.Warning(StringTable.Resolve(1922789074));
                    throw new InvalidOperationException(StringTable.Resolve(1922788877));
                }
            }

            return entry;
        }

        public LiteCollection<ReportDataRecord> ReportData() => reportData.Value;

        LiteCollection<ReportDataRecord> SetupReportData()
        {
            var collection = GetCollection<ReportDataRecord>(StringTable.Resolve(1922789693));
            collection.EnsureIndex(r => r.ScanIdentity, false);
            return collection;
        }

        public ReportDataRecord FindReportData(ScanIdentity identity, ReportKind kind, ReportFormat format, Language language, bool ensureEntryExists)
        {
            // Same lookup pattern as FindScan, keyed by the four-part report id.
            var key = ReportDataRecord.ComputeId(identity, kind, format, language);
            var entry = ReportData().FindById(key);
            if (ensureEntryExists)
            {
                if (entry == null)
                {
                    LogMe.Warning("Report record not found");
                    throw new InvalidOperationException(StringTable.Resolve(1922789670));
                }
            }

            return entry;
        }

        protected override void RegisterMappings()
        {
            // OrgUnitCode and PersonIdentity are stored as plain strings through their explicit
            // conversions. A ScanIdentity is stored in the ComputeId format, and a value that does
            // not parse reads back as null.
            Mapper.RegisterType<OrgUnitCode>(orgUnit => (string)orgUnit, value => (OrgUnitCode)value.AsString);
            Mapper.RegisterType<PersonIdentity>(person => (string)person, value => (PersonIdentity)value.AsString);
            Mapper.RegisterType<ScanIdentity>(identity => identity is null ? null : identity.ToString(StringTable.Resolve(1922795172)),
                entryId => ScanIdentity.TryParse(entryId.AsString, out var sc) ? sc : null);
        }
    }
}
