// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using MigraDoc.DocumentObjectModel;

namespace MigraDoc.Rendering
{
    /// <summary>
    /// Formatting and layout results of one document object, passed from Format to Render.
    /// </summary>
    public abstract class RenderInfo
    {
        private readonly LayoutInfo layoutInfo = new LayoutInfo();

        public abstract FormatInfo FormatInfo { get; }

        public LayoutInfo LayoutInfo => layoutInfo;

        internal DocumentObject DocumentObject { get; set; }
    }
}
