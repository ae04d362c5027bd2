// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel.Shapes
{
    /// <summary>
    /// Base of the shapes. Left and Top count from the page margins.
    /// </summary>
    public abstract class Shape : DocumentObject
    {
        internal Unit width;
        internal Unit height;
        internal Unit top;

        public Unit Width
        {
            get { return width; }
            set { width = value; }
        }

        public Unit Height
        {
            get { return height; }
            set { height = value; }
        }

        public LeftPosition Left { get; set; }

        public Unit Top
        {
            get { return top; }
            set { top = value; }
        }

        public RelativeHorizontal RelativeHorizontal { get; set; }

        public RelativeVertical RelativeVertical { get; set; }
    }
}
