using PdfSharp.Pdf;

/// <summary>
/// The PDF document a report's pages are inserted into, from the page index it names on.
/// </summary>
public abstract class ReportDocumentSource
{
    public abstract PdfDocument CreateDocument();

    public abstract int GetFirstPageIndex();
}
