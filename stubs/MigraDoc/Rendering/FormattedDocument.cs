// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.Rendering
{
    public sealed class FormattedDocument
    {
        internal FormattedDocument(int pageCount)
        {
            PageCount = pageCount;
        }

        public int PageCount { get; }
    }
}
