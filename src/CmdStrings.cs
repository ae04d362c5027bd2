/// <summary>
/// Section and field labels of the tab-separated export (ReportWriterBase). The texts are the
/// names the members carry; the shipped labels are not in the sources.
/// </summary>
internal static class CmdStrings
{
    public static string CsvHeaderSectionGeneral => "General";

    public static string CsvHeaderApplicationVersion => "Application version";

    public static string CsvHeaderExportDate => "Export date";

    public static string CsvHeaderOrgUnit => "Org unit";

    public static string CsvHeaderSectionRecordAndPerson => "Record and person";

    public static string CsvHeaderTimestampRecord => "Timestamp record";

    public static string CsvHeaderDataVersion => "Data version";

    public static string CsvHeaderRecordGUID => "Record GUID";

    public static string CsvHeaderUsername => "Username";

    public static string CsvHeaderPseudonym => "Pseudonym";

    public static string CsvHeaderGuid => "Guid";

    public static string CsvHeaderTestpersonId => "Testperson id";

    public static string CsvHeaderTestpersonWeight => "Testperson weight";

    public static string CsvHeaderLanguageId => "Language id";

    public static string CsvHeaderApplicationLanguages => "Application languages";
}
