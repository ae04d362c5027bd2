// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    public sealed class Sections : DocumentObject
    {
        internal List<Section> items = new List<Section>();

        public int Count => items.Count;

        public Section this[int index] => items[index];
    }
}
