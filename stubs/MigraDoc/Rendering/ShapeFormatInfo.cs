// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.Rendering
{
    public class ShapeFormatInfo : FormatInfo
    {
    }
}
