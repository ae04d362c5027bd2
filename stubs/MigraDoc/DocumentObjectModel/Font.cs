// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// Font settings; a value left unset is taken from the style chain.
    /// </summary>
    public sealed class Font : DocumentObject
    {
        internal string name;
        internal Unit size;
        internal bool? bold;
        internal Underline? underline;
        internal Color color;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Unit Size
        {
            get { return size; }
            set { size = value; }
        }

        public bool Bold
        {
            get { return bold ?? false; }
            set { bold = value; }
        }

        public Underline Underline
        {
            get { return underline ?? Underline.None; }
            set { underline = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
    }
}
