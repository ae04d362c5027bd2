using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;

namespace Gallabex.Storage
{
    /// <summary>
    /// The local scan store as ScanRepository uses it.
    /// </summary>
    public interface IScansStorage
    {
        IEnumerable<global::ScanRecord> EnumeratePersonScans(PersonIdentity person, OrgUnitCodeFilter ou);

        void CreateScan(ScanIdentity identity, OrgUnitCode ownerOrgUnit, bool produced);

        global::ScanRecord GetScanMetadata(ScanIdentity identity);

        void DeleteScan(ScanIdentity scan, bool deleteReports = false);

        void DeleteOldestScans(int count);

        void MoveScan(ScanIdentity identity, OrgUnitCode newOrgUnit);

        void RenamePerson(ScanIdentity identity, PersonIdentity newName);

        Task WriteScanRawDataAsync(ScanIdentity identity, Stream data);

        Task<bool> ReadScanRawDataAsync(ScanIdentity identity, Stream output);

        IEnumerable<ReportPageComment> EnumerateCommentsForReport(ScanIdentity identity, ReportKind kind);

        Task AddCommentAsync(ScanIdentity identity, ReportKind kind, ReportPageComment comment, Stream drawing, bool deleteOlderCommentsOfThisAuthor = false);

        void DeleteCommentsForPageByAuthor(ScanIdentity identity, ReportKind kind, int pageidx, string authorLogin);

        Task<bool> ReadCommentDrawingAsync(ScanIdentity identity, ReportKind kind, ReportPageComment comment, Stream output);

        CustomSurveyData GetSurvey(ScanIdentity identity, CustomSurveyKind surveyKind);

        void AddSurvey(CustomSurveyData data);
    }
}
