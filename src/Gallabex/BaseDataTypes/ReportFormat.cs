namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// Values are implicit, so inserting a member renumbers every later one.
    /// </summary>
    public enum ReportFormat
    {
        PdfDocument,
        CurrentPageAsPng,
        ImageWithDrawings,
        Html,
    }
}
