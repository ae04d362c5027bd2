/// <summary>
/// Section and field labels of the tab-separated export (ReportWriterBase). Each text names the
/// value that ReportWriterBase writes under it; the shipped labels are not in the sources.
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

    public static string CsvHeaderRecordGUID => "Testperson id";

    public static string CsvHeaderUsername => "Gender";

    public static string CsvHeaderPseudonym => "Age";

    public static string CsvHeaderGuid => "Height";

    public static string CsvHeaderTestpersonId => "Language";

    public static string CsvHeaderTestpersonWeight => "Testperson weight";

    public static string CsvHeaderLanguageId => "Languages";

    public static string CsvHeaderApplicationLanguages => "Evaluated height";
}
