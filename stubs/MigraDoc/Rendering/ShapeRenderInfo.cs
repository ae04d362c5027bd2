// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using MigraDoc.DocumentObjectModel.Shapes;

namespace MigraDoc.Rendering
{
    public abstract class ShapeRenderInfo : RenderInfo
    {
        protected ShapeRenderInfo(Shape shape)
        {
            DocumentObject = shape;
        }
    }
}
