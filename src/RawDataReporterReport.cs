using System.Globalization;
using PdfSharp.Pdf;

/// <summary>
/// The document of the biomechanical report: a new, empty PDF document that the report's pages
/// go into from its start.
/// </summary>
internal sealed class RawDataReporterReport : ReportDocumentSource
{
    public RawDataReporterReport(CultureInfo culture, string title)
    {
    }

    public override PdfDocument CreateDocument()
    {
        return new PdfDocument();
    }

    public override int GetFirstPageIndex()
    {
        return 0;
    }
}
