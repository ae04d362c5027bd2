// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel
{
    public sealed class Borders : DocumentObject
    {
        internal Border bottom = new Border();

        public Border Bottom => bottom;
    }
}
