/*
 * Sizes and draws a picture inside a shape frame. Format runs CalculateImageSize before the base
 * formatting, so the size and pixel source rectangle are stored in the ShapeOffsetInfo before
 * anything else reads it. LineWidth and Spacing hold the computed width and height, and Left, Top,
 * Right and Bottom hold the source rectangle. ShapeWidth, ShapeHeight and Render later read these
 * values. When the bitmap cannot be loaded, or its computed size is not positive,
 * imageNotAvailable is set. The frame then takes the shape's set size or 2.5 cm, and Render draws
 * only the filling and the line.
 */
using Shapes = MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using System;
using System.Diagnostics;

/// <summary>
/// Renders an image shape.
/// </summary>
public sealed class ImageShapeRenderer : CustomShapeRenderer
{
  private ImageSource2 image;
  /// <summary>
  /// Once set, it stays set for this renderer: later CalculateImageSize calls skip loading, and
  /// Render skips drawing the bitmap.
  /// </summary>
  private bool imageNotAvailable;

  /// <summary>
  /// Creates a new FormattedShapeRenderInfo for the shape, for a first layout pass.
  /// </summary>
  internal ImageShapeRenderer(XGraphics gfx, ImageSource2 image, FieldInfos fieldInfos) : base(gfx, image, fieldInfos) {
    this.image = image;
    FormattedShapeRenderInfo formatInfo = new FormattedShapeRenderInfo(shape);
    this.renderInfo = formatInfo;
  } 

  /// <summary>
  /// Reuses an existing render info, so formatting data from an earlier pass is kept.
  /// </summary>
  internal ImageShapeRenderer(XGraphics gfx, ImageSource2 image, RenderInfo renderInfo, FieldInfos fieldInfos) : base(gfx, renderInfo, fieldInfos) {
    this.image = image;
  }

  public override void Format(Area area, FormatInfo previousFormatInfo) {
    ShapeOffsetInfo formatInfo = (ShapeOffsetInfo)renderInfo.FormatInfo;
    // Sizing runs first so the format info already holds the image size when the base formatting
    // runs.
    CalculateImageSize();
    base.Format(area, previousFormatInfo);
  }

  /// <summary>
  /// Height of the shape including its line.
  /// </summary>
  override protected XUnit ShapeHeight {
    // Spacing holds the image height computed in CalculateImageSize, so the frame height is that
    // height plus the line width.
    get { return ((ShapeOffsetInfo)renderInfo.FormatInfo).Spacing + lineFormatRenderer.GetWidth(); }
  }

  /// <summary>
  /// Width of the shape including its line.
  /// </summary>
  override protected XUnit ShapeWidth {
    // LineWidth holds the image width computed in CalculateImageSize, plus the width of the line.
    get { return ((ShapeOffsetInfo)renderInfo.FormatInfo).LineWidth + lineFormatRenderer.GetWidth(); }
  }

  /// <summary>
  /// Renders the shape at its position.
  /// </summary>
  public override void Render() {
    RenderFilling();
    ShapeOffsetInfo formatInfo = (ShapeOffsetInfo)renderInfo.FormatInfo;
    Area contentArea = renderInfo.LayoutInfo.ContentArea;
    // The target starts at the top-left of the content area and is sized to the computed image
    // width and height in points.
    XRect destRect = new XRect(contentArea.X, contentArea.Y, formatInfo.LineWidth, formatInfo.Spacing);
    if (!imageNotAvailable) {
      XImage img = null;
      try {
        // Left and Top are the crop offsets in pixels, and Right and Bottom hold the cropped pixel
        // width and height, so they fill the rectangle's width and height slots.
        XRect srcRect = new XRect(formatInfo.Left, formatInfo.Top, formatInfo.Right, formatInfo.Bottom);
        img = XImage.FromBitmapSource(image.GetBitmapSource());
        // Render the image portion of the shape.
        gfx.DrawImage(img, destRect, srcRect, XGraphicsUnit.Point);
      }
      catch (Exception ex) {
        // A drawing failure is only traced, so the line below is still rendered.
        Trace.TraceWarning(ex.ToString());
      }
      finally {
        if (img != null)
          img.Dispose();
      }
    }
    RenderLine();
  }

  /// <summary>
  /// Calculates the required width and height of the image.
  /// If the image cannot be used, the width and height of the shape are taken, or 2.5 cm where they are not set.
  /// </summary>
  void CalculateImageSize() {
    ShapeOffsetInfo formatInfo = (ShapeOffsetInfo)renderInfo.FormatInfo;

    if (!imageNotAvailable) {
      XImage img = null;
      try {
        // Only InvalidOperationException is caught here; either that exception or a null result
        // marks the image unavailable.
        img = XImage.FromBitmapSource(image.GetBitmapSource());
      }
      catch (InvalidOperationException ex) {
        string msg = ex.ToString();
        Trace.TraceWarning(msg);
      }
      if (img == null) {
        imageNotAvailable = true;
      }
      else {
        try {
          // Starts from the shape's own width and height in points; hasWidth and hasHeight tell
          // whether each was set explicitly.
          XUnit shapeWidth = image.Width.Point, shapeHeight = image.Height.Point;
          bool hasWidth = !image.IsNull(StringTable.Resolve(1922764977));
          bool hasHeight = !image.IsNull(StringTable.Resolve(1922801421));
          XUnit width = shapeWidth, height = shapeHeight,
                width_res, height_res;

          double pixelWidth = img.PixelWidth;
          bool hasResolution = image.GetResolution().HasValue;
          double horzRes;
          if (hasResolution)
            horzRes = image.GetResolution().Value;

          else
            horzRes = img.HorizontalResolution;
          // Natural size comes from pixels over resolution: 600 px at 300 dpi gives 2 in, which is
          // 144 pt. A resolution set on the image overrides the bitmap's own, for both axes.
          width_res = XUnit.FromInch(pixelWidth / horzRes);

          double pixelHeight = img.PixelHeight;
          double vertRes;
          if (hasResolution)
            vertRes = image.GetResolution().Value;

          else
            vertRes = img.VerticalResolution;
          height_res = XUnit.FromInch(pixelHeight / vertRes);

          // An unset lock counts as locked; the scales default to 0 but are applied only when set.
          bool lockRatio = !image.GetLockAspectRatio().HasValue || image.GetLockAspectRatio().Value;
          double scaleHeight = (image.GetScaleHeight().HasValue ? image.GetScaleHeight().Value : 0d),
                 scaleWidth = (image.GetScaleWidth().HasValue ? image.GetScaleWidth().Value : 0d);
          bool hasScaleHeight = image.GetScaleHeight().HasValue;
          bool hasScaleWidth = image.GetScaleWidth().HasValue;

          // With the ratio locked and at most one scale set, the unset dimension follows the set
          // one: natural 144×72 pt with width set to 72 pt gives height 72/144×72 = 36 pt. Any set
          // scale then multiplies both dimensions.
          if (lockRatio && !(hasScaleHeight && hasScaleWidth)) {
            if (hasWidth && !hasHeight)
              height = height_res / width_res * shapeWidth;

            else if (hasHeight && !hasWidth)
              width = width_res / height_res * shapeHeight;

            else if (!hasHeight && !hasWidth) {
              height = height_res;
              width = width_res;
            }
            if (hasScaleHeight) {
              height = height * scaleHeight;
              width = width * scaleHeight;
            }

            if (hasScaleWidth) {
              height = height * scaleWidth;
              width = width * scaleWidth;
            }
          }
          else {
            // When unlocked, or when both scales are set, each unset dimension takes its natural
            // size and each scale applies only to its own dimension.
            if (!hasHeight)
              height = height_res;

            if (!hasWidth)
              width = width_res;

            if (hasScaleHeight)
              height = height * scaleHeight;

            if (hasScaleWidth)
              width = width * scaleWidth;
          }
          // The full bitmap is the source rectangle unless cropping narrows it below.
          formatInfo.Right = (int)pixelWidth;
          formatInfo.Bottom = (int)pixelHeight;

          if (image.GetPictureFormat() != null) {
            Shapes.PictureFormat pictureFormat = image.GetPictureFormat();
            XUnit cropLeft = pictureFormat.CropLeft.Point, cropRight = pictureFormat.CropRight.Point,
                  cropTop = pictureFormat.CropTop.Point, cropBottom = pictureFormat.CropBottom.Point;

            // Crop margins are in points; inches times resolution turns them into pixels, so 36 pt
            // = 0.5 in at 300 dpi skips 150 px.
            formatInfo.Left = (int)(horzRes * cropLeft.Inch);
            formatInfo.Top = (int)(vertRes * cropTop.Inch);
            formatInfo.Right -= (int)(horzRes * new XUnit(cropLeft + cropRight).Inch);
            formatInfo.Bottom -= (int)(vertRes * new XUnit(cropTop + cropBottom).Inch);

            // Scales the margins by displayed size over natural size, so the amount cut from the
            // output size matches the amount cut from the bitmap.
            double horzScale = width / width_res;
            double vertScale = height / height_res;
            cropLeft = horzScale * cropLeft; cropRight = horzScale * cropRight;
            cropTop = vertScale * cropTop; cropBottom = vertScale * cropBottom;

            height = height - cropTop - cropBottom;
            width = width - cropLeft - cropRight;
          }

          // A non-positive size, such as when crops exceed the image, marks the image unavailable;
          // the block at the end then replaces the 2.5 cm values with any explicitly set size.
          if (height <= 0 || width <= 0) {
            formatInfo.LineWidth = XUnit.FromCentimeter(2.5);
            formatInfo.Spacing = XUnit.FromCentimeter(2.5);
            imageNotAvailable = true;
          }
          else {
            // A positive constraint caps the size, and with the ratio locked the other dimension
            // shrinks by the same factor. Width is capped before height, so a height cap can
            // shrink the width again.
            if (image.GetConstraintWidth().HasValue && (float)image.GetConstraintWidth().Value > 0f) {
              if (width > image.GetConstraintWidth().Value.Point) {
                if (lockRatio)
                  height = height * (image.GetConstraintWidth().Value.Point / width);
                width = image.GetConstraintWidth().Value.Point;
              }
            }

            if (image.GetConstraintHeight().HasValue && (float)image.GetConstraintHeight().Value > 0f) {
              if (height > image.GetConstraintHeight().Value.Point) {
                if (lockRatio)
                  width = width * (image.GetConstraintHeight().Value.Point / height);
                height = image.GetConstraintHeight().Value.Point;
              }
            }
            formatInfo.LineWidth = width;
            formatInfo.Spacing = height;
          }
        }
        catch (Exception ex) {
          Trace.TraceWarning(ex.ToString());
          imageNotAvailable = true;
        }
        finally {
          if (img != null)
            img.Dispose();
        }
      }
    }

    // The fallback frame uses the set width and height, otherwise 2.5 cm for each.
    if (imageNotAvailable) {
      if (!image.IsNull(StringTable.Resolve(1922764977))) {
        formatInfo.LineWidth = image.Width.Point;
      }
      else {
        formatInfo.LineWidth = XUnit.FromCentimeter(2.5);
      }

      if (!image.IsNull(StringTable.Resolve(1922801421))) {
        formatInfo.Spacing = image.Height.Point;
      }
      else {
        formatInfo.Spacing = XUnit.FromCentimeter(2.5);
      }
    }
  }
}
