// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel
{
    public sealed class Style : DocumentObject
    {
        internal string name;
        internal string baseStyleName;
        internal ParagraphFormat paragraphFormat = new ParagraphFormat();

        internal Style(string name, string baseStyleName)
        {
            this.name = name;
            this.baseStyleName = baseStyleName;
        }

        public Font Font => paragraphFormat.Font;

        public ParagraphFormat ParagraphFormat => paragraphFormat;
    }
}
