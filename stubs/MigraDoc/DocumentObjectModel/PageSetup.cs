// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using PdfSharp.Drawing;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// Page format and margins; an unset margin is 2.5 cm.
    /// </summary>
    public sealed class PageSetup : DocumentObject
    {
        internal static readonly double DefaultMargin = XUnit.FromCentimeter(2.5).Point;

        /// <summary>
        /// The distance from the bottom edge of the page to the bottom of the footer.
        /// </summary>
        internal static readonly double FooterDistance = XUnit.FromCentimeter(1.25).Point;

        internal Unit leftMargin;
        internal Unit rightMargin;
        internal Unit topMargin;
        internal Unit bottomMargin;

        public PageFormat PageFormat { get; set; }

        public BreakType SectionStart { get; set; }

        public Unit LeftMargin
        {
            get { return leftMargin; }
            set { leftMargin = value; }
        }

        public Unit RightMargin
        {
            get { return rightMargin; }
            set { rightMargin = value; }
        }

        public Unit TopMargin
        {
            get { return topMargin; }
            set { topMargin = value; }
        }

        public Unit BottomMargin
        {
            get { return bottomMargin; }
            set { bottomMargin = value; }
        }

        /// <summary>
        /// The page size in points; A4 is the only format.
        /// </summary>
        internal XSize PageSize => new XSize(XUnit.FromMillimeter(210).Point, XUnit.FromMillimeter(297).Point);

        internal static double OrDefault(Unit margin)
        {
            return margin.IsEmpty ? DefaultMargin : margin.Point;
        }
    }
}
