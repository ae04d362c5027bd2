// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// A border line; drawn only when visible, by default 0.5 pt wide and black.
    /// </summary>
    public sealed class Border : DocumentObject
    {
        internal Unit width;
        internal Color color;

        public Unit Width
        {
            get { return width; }
            set { width = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public bool Visible { get; set; }
    }
}
