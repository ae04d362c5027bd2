// Stand-in for a PDFsharp 1.x (WPF build) member that PDFsharp 6.2.4 lacks, written against PDFsharp 6.2.4.

using System.IO;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;

/// <summary>
/// Gives <see cref="XImage"/> back its static FromBitmapSource.
/// </summary>
public static class XImageCompat
{
    extension(XImage)
    {
        /// <summary>
        /// Encodes the bitmap as PNG, which keeps its pixels and resolution, and reads that.
        /// </summary>
        public static XImage FromBitmapSource(BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return XImage.FromStream(stream);
        }
    }
}
