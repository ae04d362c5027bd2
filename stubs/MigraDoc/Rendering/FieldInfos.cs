// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.Rendering
{
    /// <summary>
    /// The values of the page fields on the page being rendered.
    /// </summary>
    public sealed class FieldInfos
    {
        internal FieldInfos(int pageNumber, int numPages)
        {
            PageNumber = pageNumber;
            NumPages = numPages;
        }

        internal int PageNumber { get; }

        internal int NumPages { get; }
    }
}
