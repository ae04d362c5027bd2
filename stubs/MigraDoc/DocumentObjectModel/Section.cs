// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// A section; it is rendered as one page. Its elements are paragraphs and tables, which flow
    /// down from the top margin, and text frames, which sit at their own positions.
    /// </summary>
    public sealed class Section : DocumentObject
    {
        internal PageSetup pageSetup = new PageSetup();
        internal HeadersFooters footers = new HeadersFooters();
        internal List<DocumentObject> elements = new List<DocumentObject>();

        public PageSetup PageSetup => pageSetup;

        public HeadersFooters Footers => footers;

        public Paragraph AddParagraph()
        {
            var result = new Paragraph();
            elements.Add(result);
            return result;
        }

        public Table AddTable()
        {
            var result = new Table();
            elements.Add(result);
            return result;
        }

        public TextFrame AddTextFrame()
        {
            var result = new TextFrame();
            elements.Add(result);
            return result;
        }
    }
}
