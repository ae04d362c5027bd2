// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using MigraDoc.DocumentObjectModel;
using PdfSharp.Drawing;

namespace MigraDoc.Rendering
{
    /// <summary>
    /// Renders the pages of a document. Each section is one page.
    /// </summary>
    public sealed class DocumentRenderer
    {
        private readonly Document document;

        public DocumentRenderer(Document document)
        {
            this.document = document;
        }

        public FormattedDocument FormattedDocument { get; private set; }

        /// <summary>
        /// Font options of the text; the PDF renderer sets them from its unicode flag.
        /// </summary>
        internal XPdfFontOptions FontOptions { get; set; } = XPdfFontOptions.UnicodeDefault;

        public void PrepareDocument()
        {
            FormattedDocument = new FormattedDocument(document.Sections.Count);
        }

        /// <summary>
        /// Draws the page with this number (counted from 1) into the graphics, in points from the
        /// top left corner of the page.
        /// </summary>
        public void RenderPage(XGraphics gfx, int page)
        {
            var fieldInfos = new FieldInfos(page, FormattedDocument.PageCount);
            var section = document.Sections[page - 1];
            new SectionRenderer(gfx, document.Styles, fieldInfos, FontOptions).Render(section, FindFooter(page - 1));
        }

        /// <summary>
        /// The footer of the section, or else of the nearest earlier section that has one.
        /// </summary>
        private HeaderFooter FindFooter(int sectionIndex)
        {
            for (var index = sectionIndex; index >= 0; index--)
            {
                var footer = document.Sections[index].Footers.Primary;
                if (footer.elements.Count > 0)
                    return footer;
            }
            return null;
        }
    }
}
