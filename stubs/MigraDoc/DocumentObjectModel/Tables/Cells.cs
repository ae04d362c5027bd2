// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel.Tables
{
    public sealed class Cells : DocumentObject
    {
        internal List<Cell> items = new List<Cell>();

        /// <summary>
        /// The cell in the column with this index; cells come into being when first asked for.
        /// </summary>
        public Cell this[int index]
        {
            get
            {
                while (items.Count <= index)
                    items.Add(new Cell());
                return items[index];
            }
        }
    }
}
