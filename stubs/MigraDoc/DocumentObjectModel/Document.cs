// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel
{
    public sealed class Document : DocumentObject
    {
        internal Styles styles = new Styles();
        internal Sections sections = new Sections();

        public Styles Styles => styles;

        public Sections Sections => sections;

        public Section AddSection()
        {
            var result = new Section();
            sections.items.Add(result);
            return result;
        }

        /// <summary>
        /// A deep copy: changing the copy (for example adding a footer) leaves this document as it is.
        /// </summary>
        public Document Clone()
        {
            return (Document)DeepCopy();
        }
    }
}
