// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel
{
    internal sealed class TabStop
    {
        internal TabStop(Unit position, TabAlignment alignment)
        {
            Position = position;
            Alignment = alignment;
        }

        internal Unit Position { get; }

        internal TabAlignment Alignment { get; }
    }
}
