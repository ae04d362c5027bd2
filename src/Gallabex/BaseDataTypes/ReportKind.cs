namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// IScansStorage keeps comments per scan and per ReportKind.
    /// </summary>
    public enum ReportKind
    {
        Summary,
        Biomech,
    }
}
