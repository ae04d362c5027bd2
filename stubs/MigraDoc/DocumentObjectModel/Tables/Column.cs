// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel.Tables
{
    /// <summary>
    /// A table column; an unset width is 2.5 cm.
    /// </summary>
    public sealed class Column : DocumentObject
    {
        internal Unit width;
    }
}
