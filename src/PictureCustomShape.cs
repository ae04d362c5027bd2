using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;

/// <summary>
/// A figure placed in a MigraDoc paragraph, drawn by <see cref="DrawingShapeRenderer"/> from its
/// page layout. Only its width limit and crop are ever set; the renderer's other settings read as
/// unset.
/// </summary>
internal sealed class PictureCustomShape : CustomShape
{
    static PictureCustomShape()
    {
        CustomShapeRenderer.RegisterCustomRendererProvider((gfx, shape, renderInfo, fieldInfos) =>
        {
            var pictureShape = shape as PictureCustomShape;
            if (pictureShape == null)
                return null;
            return renderInfo == null
                ? new DrawingShapeRenderer(gfx, pictureShape, fieldInfos)
                : new DrawingShapeRenderer(gfx, pictureShape, renderInfo, fieldInfos);
        });
    }

    private readonly IPageLayout source;
    private Unit? widthUnit;
    private PictureFormat pictureFormat;

    public PictureCustomShape(IPageLayout source)
    {
        this.source = source;
    }

    public IPageLayout GetSource()
    {
        return source;
    }

    /// <summary>
    /// The widest the figure is drawn; a wider one is scaled down.
    /// </summary>
    public Unit? GetWidthUnit()
    {
        return widthUnit;
    }

    public void SetWidthUnit(Unit value)
    {
        widthUnit = value;
    }

    /// <summary>
    /// The tallest the figure is drawn.
    /// </summary>
    public Unit? GetHeightUnit()
    {
        return null;
    }

    /// <summary>
    /// The scale factors of the width and height.
    /// </summary>
    public double? GetWidth()
    {
        return null;
    }

    public double? GetHeight()
    {
        return null;
    }

    public bool? GetLockAspectRatio()
    {
        return null;
    }

    public PictureFormat GetPictureFormat()
    {
        return pictureFormat;
    }

    public void SetPictureFormat(PictureFormat value)
    {
        SetParent(value);
        pictureFormat = value;
    }
}
