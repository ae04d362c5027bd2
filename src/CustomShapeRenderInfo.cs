/*
 * Render info for a MigraDoc shape that creates one ShapeRectInfo on first FormatInfo access and
 * reuses it afterward.
 */
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;

sealed class CustomShapeRenderInfo : ShapeRenderInfo
{
    ShapeRectInfo formatInfo;
    public CustomShapeRenderInfo(Shape shape) : base(shape)
    {
    }
    public override FormatInfo FormatInfo
    {
        get
        {
            if (formatInfo == null)
                formatInfo = new ShapeRectInfo();
            return formatInfo;
        }
    }
}
