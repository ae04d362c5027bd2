// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// A footer. A section whose footer is empty uses the footer of the nearest earlier section.
    /// </summary>
    public sealed class HeaderFooter : DocumentObject
    {
        internal List<DocumentObject> elements = new List<DocumentObject>();

        public Paragraph AddParagraph()
        {
            var result = new Paragraph();
            elements.Add(result);
            return result;
        }
    }
}
