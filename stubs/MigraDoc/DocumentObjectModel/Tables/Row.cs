// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel.Tables
{
    /// <summary>
    /// A table row. Its height is at least <see cref="Height"/> and grows with the content, unless
    /// the rule is Exactly. <see cref="Format"/> applies to the paragraphs of its cells.
    /// </summary>
    public sealed class Row : DocumentObject
    {
        internal Unit height;
        internal ParagraphFormat format = new ParagraphFormat();
        internal Borders borders = new Borders();
        internal Cells cells = new Cells();

        public Unit Height
        {
            get { return height; }
            set { height = value; }
        }

        public RowHeightRule HeightRule { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public ParagraphFormat Format => format;

        public Borders Borders => borders;

        public Cells Cells => cells;
    }
}
