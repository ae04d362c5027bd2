// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using PdfSharp.Drawing;

namespace MigraDoc.Rendering
{
    /// <summary>
    /// A rectangle on the page, in points.
    /// </summary>
    public sealed class Area
    {
        internal Area(double x, double y, double width, double height)
        {
            X = XUnit.FromPoint(x);
            Y = XUnit.FromPoint(y);
            Width = XUnit.FromPoint(width);
            Height = XUnit.FromPoint(height);
        }

        public XUnit X { get; }

        public XUnit Y { get; }

        internal XUnit Width { get; }

        internal XUnit Height { get; }
    }
}
