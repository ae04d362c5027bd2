// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel.Shapes
{
    /// <summary>
    /// Cropping of a picture; the custom shape renderers read it.
    /// </summary>
    public sealed class PictureFormat : DocumentObject
    {
        public PictureFormat()
        {
        }

        /// <summary>
        /// The parent is not kept: nothing reads it.
        /// </summary>
        public PictureFormat(DocumentObject parent)
        {
        }

        public Unit CropLeft { get; set; }

        public Unit CropRight { get; set; }

        public Unit CropTop { get; set; }

        public Unit CropBottom { get; set; }
    }
}
