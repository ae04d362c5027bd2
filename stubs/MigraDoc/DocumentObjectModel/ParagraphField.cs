// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// The non-text items of a paragraph.
    /// </summary>
    internal enum ParagraphField
    {
        Tab,
        PageNumber,
        NumPages
    }
}
