// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel
{
    public enum LineSpacingRule
    {
        Single,
        Exactly
    }
}
