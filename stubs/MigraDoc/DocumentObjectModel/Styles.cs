// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// The document's styles. It starts with the style "Normal", the root of every other style.
    /// </summary>
    public sealed class Styles : DocumentObject
    {
        internal const string NormalName = "Normal";

        internal List<Style> items = new List<Style> { new Style(NormalName, null) };

        /// <summary>
        /// Returns the style with this name; a name not yet known gets a new style based on Normal.
        /// </summary>
        public Style this[string name] => Find(name) ?? AddStyle(name, NormalName);

        /// <summary>
        /// Adds a style, replacing any style of the same name.
        /// </summary>
        public Style AddStyle(string name, string baseName)
        {
            items.RemoveAll(style => style.name == name);
            var result = new Style(name, baseName);
            items.Add(result);
            return result;
        }

        internal Style Find(string name)
        {
            return items.Find(style => style.name == name);
        }
    }
}
