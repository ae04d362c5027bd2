// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;
using MigraDoc.DocumentObjectModel.Tables;

namespace MigraDoc.DocumentObjectModel.Shapes
{
    /// <summary>
    /// A frame at a fixed place on the page holding paragraphs and tables. It takes no room in the
    /// section's flow; an unset width reaches to the right margin.
    /// </summary>
    public sealed class TextFrame : Shape
    {
        internal List<DocumentObject> elements = new List<DocumentObject>();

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
    }
}
