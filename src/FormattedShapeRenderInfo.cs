using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;

/// <summary>
/// Informations to render a shape.
/// </summary>
internal sealed class FormattedShapeRenderInfo : ShapeRenderInfo
{
    private ShapeOffsetInfo _formatInfo;

    public FormattedShapeRenderInfo(Shape shape) : base(shape)
    {
    }

    /// <summary>
    /// Gets the formatting information.
    /// </summary>
    public override FormatInfo FormatInfo
    {
        // This is created on first read, so it is never null and the same instance comes back each
        // time.
        get { return _formatInfo ?? (_formatInfo = new ShapeOffsetInfo()); }
    }
}
