// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel.Tables
{
    public sealed class Rows : DocumentObject
    {
        internal List<Row> items = new List<Row>();

        public Row this[int index] => items[index];

        public Row AddRow()
        {
            var result = new Row();
            items.Add(result);
            return result;
        }
    }
}
