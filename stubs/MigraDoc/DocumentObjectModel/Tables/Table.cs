// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel.Tables
{
    /// <summary>
    /// A table with fixed column widths. Cell padding defaults to 1.2 mm left and right and 0 at
    /// top and bottom.
    /// </summary>
    public sealed class Table : DocumentObject
    {
        internal Columns columns = new Columns();
        internal Rows rows = new Rows();
        internal Unit leftPadding;
        internal Unit rightPadding;
        internal Unit topPadding;
        internal Unit bottomPadding;

        public Columns Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        public Rows Rows => rows;

        public Unit LeftPadding
        {
            get { return leftPadding; }
            set { leftPadding = value; }
        }

        public Unit RightPadding
        {
            get { return rightPadding; }
            set { rightPadding = value; }
        }

        public Unit TopPadding
        {
            get { return topPadding; }
            set { topPadding = value; }
        }

        public Unit BottomPadding
        {
            get { return bottomPadding; }
            set { bottomPadding = value; }
        }

        public Row AddRow()
        {
            return rows.AddRow();
        }
    }
}
