// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;
using MigraDoc.DocumentObjectModel.Shapes;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// A paragraph: a run of texts, tabs, page fields and inline custom shapes in one font.
    /// </summary>
    public sealed class Paragraph : DocumentObject
    {
        internal ParagraphFormat format = new ParagraphFormat();

        /// <summary>
        /// Each item is a string, a <see cref="ParagraphField"/> or a <see cref="CustomShape"/>.
        /// </summary>
        internal List<object> elements = new List<object>();

        /// <summary>
        /// The style name; unset means Normal.
        /// </summary>
        public string Style { get; set; }

        public ParagraphFormat Format => format;

        public void AddText(string text)
        {
            elements.Add(text);
        }

        public void AddTab()
        {
            elements.Add(ParagraphField.Tab);
        }

        public void AddPageField()
        {
            elements.Add(ParagraphField.PageNumber);
        }

        public void AddNumPagesField()
        {
            elements.Add(ParagraphField.NumPages);
        }

        public void Add(CustomShape shape)
        {
            elements.Add(shape);
        }
    }
}
