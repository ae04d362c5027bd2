// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.Rendering
{
    public sealed class LayoutInfo
    {
        /// <summary>
        /// Where the shape is drawn; set by Format and moved to the shape's place on the page
        /// before Render.
        /// </summary>
        public Area ContentArea { get; internal set; }
    }
}
