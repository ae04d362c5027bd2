// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel.Tables
{
    public sealed class Columns : DocumentObject
    {
        internal List<Column> items = new List<Column>();

        public Columns(params Unit[] widths)
        {
            foreach (var width in widths)
                items.Add(new Column { width = width });
        }
    }
}
