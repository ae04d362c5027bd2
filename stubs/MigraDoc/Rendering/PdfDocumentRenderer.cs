// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using MigraDoc.DocumentObjectModel;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace MigraDoc.Rendering
{
    /// <summary>
    /// Renders a document into a new PDF document, one page per section.
    /// </summary>
    public sealed class PdfDocumentRenderer
    {
        private readonly bool unicode;

        public PdfDocumentRenderer(bool unicode)
        {
            this.unicode = unicode;
        }

        public Document Document { get; set; }

        public PdfDocument PdfDocument { get; private set; }

        public void RenderDocument()
        {
            var renderer = new DocumentRenderer(Document)
            {
                FontOptions = unicode ? XPdfFontOptions.UnicodeDefault : XPdfFontOptions.WinAnsiDefault
            };
            renderer.PrepareDocument();
            PdfDocument = new PdfDocument();
            for (var page = 1; page <= renderer.FormattedDocument.PageCount; page++)
            {
                var size = Document.Sections[page - 1].PageSetup.PageSize;
                var pdfPage = PdfDocument.AddPage();
                pdfPage.Width = XUnit.FromPoint(size.Width);
                pdfPage.Height = XUnit.FromPoint(size.Height);
                using (var gfx = XGraphics.FromPdfPage(pdfPage))
                {
                    renderer.RenderPage(gfx, page);
                }
            }
        }
    }
}
