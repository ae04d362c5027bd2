// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel.Tables
{
    public sealed class Cell : DocumentObject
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
