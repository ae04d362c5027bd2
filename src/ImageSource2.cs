using System.Windows.Media.Imaging;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;

/// <summary>
/// A bitmap placed in a MigraDoc paragraph, drawn by <see cref="ImageShapeRenderer"/>.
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
    private Unit? constraintHeight;
    private double? resolution;
    private double? scaleWidth;
    private double? scaleHeight;
    private bool? lockAspectRatio;
    private PictureFormat pictureFormat;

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
        return constraintHeight;
    }

    /// <summary>
    /// The resolution (dpi) to use in place of the bitmap's own.
    /// </summary>
    public double? GetResolution()
    {
        return resolution;
    }

    public double? GetScaleWidth()
    {
        return scaleWidth;
    }

    public double? GetScaleHeight()
    {
        return scaleHeight;
    }

    public bool? GetLockAspectRatio()
    {
        return lockAspectRatio;
    }

    public PictureFormat GetPictureFormat()
    {
        return pictureFormat;
    }
}
