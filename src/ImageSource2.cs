using System.Windows.Media.Imaging;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;

/// <summary>
/// A bitmap placed in a MigraDoc paragraph, drawn by <see cref="ImageShapeRenderer"/>. Only its
/// width limit is ever set; the renderer's other settings read as unset.
/// </summary>
internal sealed class ImageSource2 : CustomShape
{
    static ImageSource2()
    {
        CustomShapeRenderer.RegisterCustomRendererProvider((gfx, shape, renderInfo, fieldInfos) =>
        {
            var image = shape as ImageSource2;
            if (image == null)
                return null;
            return renderInfo == null
                ? new ImageShapeRenderer(gfx, image, fieldInfos)
                : new ImageShapeRenderer(gfx, image, renderInfo, fieldInfos);
        });
    }

    private readonly BitmapSource bitmapSource;
    private Unit? constraintWidth;

    public ImageSource2(BitmapSource bitmapSource)
    {
        this.bitmapSource = bitmapSource;
    }

    public BitmapSource GetBitmapSource()
    {
        return bitmapSource;
    }

    /// <summary>
    /// The widest the image is drawn; a wider one is scaled down.
    /// </summary>
    public void SetWidthUnit(Unit value)
    {
        constraintWidth = value;
    }

    public Unit? GetConstraintWidth()
    {
        return constraintWidth;
    }

    public Unit? GetConstraintHeight()
    {
        return null;
    }

    /// <summary>
    /// The resolution (dpi) to use in place of the bitmap's own.
    /// </summary>
    public double? GetResolution()
    {
        return null;
    }

    public double? GetScaleWidth()
    {
        return null;
    }

    public double? GetScaleHeight()
    {
        return null;
    }

    public bool? GetLockAspectRatio()
    {
        return null;
    }

    public PictureFormat GetPictureFormat()
    {
        return null;
    }
}
