// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using PdfSharp.Drawing;

namespace MigraDoc.DocumentObjectModel
{
    public struct Color
    {
        private readonly byte r;
        private readonly byte g;
        private readonly byte b;
        private readonly bool isSet;

        public Color(byte r, byte g, byte b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            isSet = true;
        }

        internal bool IsEmpty => !isSet;

        internal XColor ToXColor()
        {
            return XColor.FromArgb(r, g, b);
        }
    }
}
