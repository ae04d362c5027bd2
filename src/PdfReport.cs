/*
 * Presents a page-based report builder as a titled document whose pages can be indexed and
 * enumerated, and writes it out as PDF. WriteTo renders the builder's footered MigraDoc document,
 * paints each page's preview bitmap over the matching PDF page, then sets the metadata and saves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using Gallabex.Reports.Properties;

public sealed class PdfReport : ChartBase, IPageDocument, IEnumerable<IPageSource>
{
    readonly PostureReportBuilder2 view;
    readonly string tittle; readonly int? mainPage;

    public PdfReport(string title, PostureReportBuilder2 source, CultureInfo culture)
        : base(culture ?? CultureInfo.CurrentUICulture)
    {
        // The start page is read once here; GetMainPageIndexOrNull returns this captured value.
        tittle = title; view = source; mainPage = source.GetStartPage();
    }

    public string Title => tittle;
    public string GetTitleText() => ReportFormatting.ToSafeFileName(Title, null);
    public int PageCount => view.PageCount;
    public int? GetMainPageIndexOrNull() => mainPage;
    /// <summary>
    /// Each index access asks the builder for a fresh page renderer, and both enumerators go
    /// through this indexer.
    /// </summary>
    public IPageSource this[int index] => view.GetPageRenderer(index);

    IEnumerator<IPageSource> IEnumerable<IPageSource>.GetEnumerator()
    {
        const int page = 0;
        // PageCount is re-read on every pass, so enumeration follows the builder's count at that
        // moment.
        for (var index = page; index < view.PageCount; index++)
            yield return this[index];
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        const int page = 0;
        for (var index = page; index < view.PageCount; index++)
            yield return this[index];
    }

    public CultureInfo Culture => base.Culture;

    public void WriteTo(Stream stream)
    {
        var renderer = new PdfDocumentRenderer(true) { Document = view.CreateFooteredDocument() };
        renderer.RenderDocument();
        var document = renderer.PdfDocument;

        for (var index = 0; index < document.PageCount; index++)
        {
            // The rendered PDF may have more pages than the builder reports; those extra pages
            // keep their rendered content and get no preview drawn.
            if (index >= PageCount) break;
            var page = this[index];
            if (page.GetPagePreview() != null)
            {
                // Graphics and dimensions use the same page unit, so the image rectangle, placed
                // at the origin with the page's full size, covers the whole rendered page.
                using (var graphics = XGraphics.FromPdfPage(document.Pages[index], page.GetUnit()))
                {
                    var size = PageExtensions.GetDimensions(page, page.GetUnit());
                    var image = XImage.FromBitmapSource(page.GetPagePreview());
                    graphics.DrawImage(image, new XRect { Size = size });
                }
            }
        }

        document.Info.Author = document.Info.Creator = Localize(() => Resources.PdfAuthor);
        document.Info.Subject = document.Info.Title = Title;
        // Passing false leaves the stream open for the caller to close.
        document.Save(stream, false);
    }
}
