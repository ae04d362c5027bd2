/*
 * Holds the settings of a picture placed as a custom shape: source name, optional size, aspect
 * lock, cropping format and resolution. The static constructor registers a provider that builds an
 * ImageShapeRenderer2 for shapes of this type, reusing render info from an earlier pass when one
 * is passed. For any other shape the provider returns null.
 */
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;

/// <summary>
/// Custom shape holding a picture, rendered by <see cref="ImageShapeRenderer2"/>.
/// </summary>
internal sealed class PictureCustomShape2 : CustomShape
{
  #region Platform

  static PictureCustomShape2()
  {
    // This runs once, when the type is first used, so the provider is registered before any
    // instance exists.
    CustomShapeRenderer.RegisterCustomRendererProvider((gfx, shape, renderInfo, fieldInfos) =>
    {
      if (shape is PictureCustomShape2 pictureShape)
      {
        if (renderInfo != null)
          return new ImageShapeRenderer2(gfx, pictureShape, renderInfo, fieldInfos);

        return new ImageShapeRenderer2(gfx, pictureShape, fieldInfos);
      }

      return null;
    });
  }

  #endregion

  #region Fields

  private string sourceName;
  /// <summary>
  /// Null means the value is unset.
  /// </summary>
  private double? width;
  private double? height;
  private bool? lockAspectRatio;
  private PictureFormat pictureFormat;
  private double? resolution;

  #endregion

  public PictureCustomShape2(string sourceName)
  {
    #region Ctor.

    this.sourceName = sourceName;

    #endregion
  }

  #region Accessor

  public string GetSourceName()
  {
    return sourceName;
  }

  public double? GetWidth()
  {
    return width;
  }

  public void SetWidth(double? value)
  {
    width = value;
  }

  public double? GetHeight()
  {
    return height;
  }

  public void SetHeight(double? value)
  {
    height = value;
  }

  public bool? GetLockAspectRatio()
  {
    return lockAspectRatio;
  }

  public void SetLockAspectRatio(bool? value)
  {
    lockAspectRatio = value;
  }

  public PictureFormat GetPictureFormat()
  {
    // Created on first access with this shape as its parent, so this getter never returns null.
    if (pictureFormat == null)
      pictureFormat = new PictureFormat(this);
    return pictureFormat;
  }

  public void SetPictureFormat(PictureFormat value)
  {
    // Hands the new format to SetParent before storing it.
    SetParent(value);
    pictureFormat = value;
  }

  public double? GetResolution()
  {
    return resolution;
  }

  public void SetResolution(double? value)
  {
    resolution = value;
  }

  #endregion
}
