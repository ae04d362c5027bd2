// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.Rendering
{
    /// <summary>
    /// What formatting found out about an object, kept for rendering it.
    /// </summary>
    public abstract class FormatInfo
    {
    }
}
