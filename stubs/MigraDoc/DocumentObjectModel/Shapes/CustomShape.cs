// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel.Shapes
{
    /// <summary>
    /// A shape placed inline in a paragraph and drawn by the renderer that a provider registered
    /// with <see cref="MigraDoc.Rendering.CustomShapeRenderer.RegisterCustomRendererProvider"/> makes for it.
    /// </summary>
    public abstract class CustomShape : Shape
    {
    }
}
