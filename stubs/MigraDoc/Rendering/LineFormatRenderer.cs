// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using PdfSharp.Drawing;

namespace MigraDoc.Rendering
{
    /// <summary>
    /// The outline of a shape. Shapes here have no line format, so the outline has no width and
    /// is not drawn.
    /// </summary>
    public sealed class LineFormatRenderer
    {
        internal LineFormatRenderer()
        {
        }

        public XUnit GetWidth()
        {
            return XUnit.FromPoint(0);
        }
    }
}
