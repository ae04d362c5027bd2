/*
 * Sizes and draws a picture shape whose image is loaded from embedded resources by source name.
 * Format first calls CalcShapeContentSize, which loads the image and works out its natural size
 * from pixel count and resolution. It then applies any explicit width and height, the aspect-ratio
 * lock, scale factors and cropping. The resulting content size goes into ShapeOffsetInfo.LineWidth
 * and Spacing, and the pixel source rectangle into Left, Top, Right and Bottom. ShapeWidth and
 * ShapeHeight read these values back for the base layout, and Render later draws the image's
 * source rectangle into the content area. A load or sizing failure sets imageFailed, so Render
 * skips the image and the shape keeps a fallback size.
 */
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using System;
using System.Diagnostics;

/// <summary>
/// Defines how a CustomShape object is rendered by PdfSharp. 
/// </summary>
public sealed class ImageShapeRenderer2: CustomShapeRenderer {
  /// <summary>
  /// The picture shape this renderer works on; both constructors set it, and CalcShapeContentSize
  /// and Render read its source name and sizing settings.
  /// </summary>
  PictureCustomShape2 pictureShape;

  /// <summary>
  /// Set once loading or sizing fails and never cleared, so every later Format or Render on this
  /// instance skips the image.
  /// </summary>
  bool imageFailed = false;

  /// <summary>
  /// Formatting constructor: creates fresh render info for the shape, which Format later fills
  /// through CalcShapeContentSize.
  /// </summary>
  internal ImageShapeRenderer2(XGraphics graphics, PictureCustomShape2 shape, FieldInfos fieldInfos) : base(graphics, shape, fieldInfos) {
    this.pictureShape = shape;
    this.renderInfo = new FormattedShapeRenderInfo(base.shape);
  }
  /// <summary>
  /// Rendering constructor: reuses render info produced by an earlier Format, so Render reads the
  /// content size and source rectangle stored there.
  /// </summary>
  internal ImageShapeRenderer2(XGraphics graphics, PictureCustomShape2 shape, RenderInfo renderInfo, FieldInfos fieldInfos) : base(graphics, renderInfo, fieldInfos) => this.pictureShape = shape;

  /// <summary>
  /// CalcShapeContentSize must run before base.Format, because the base formatting queries
  /// ShapeWidth and ShapeHeight, which read LineWidth and Spacing.
  /// </summary>
  public override void Format(Area area, FormatInfo previousFormatInfo) {
    var formatInfo = (ShapeOffsetInfo) base.renderInfo.FormatInfo;

    // Do Initialization & Precalculation.
    CalcShapeContentSize();

    // Delegate Formatting to Renderer.
    base.Format(area, previousFormatInfo);
  }

  /// <summary>
  /// Spacing holds the content height computed in CalcShapeContentSize; the border width from the
  /// line format is added to give the outer size.
  /// </summary>
  protected override XUnit ShapeHeight => ((ShapeOffsetInfo) base.renderInfo.FormatInfo).Spacing + this.lineFormatRenderer.GetWidth();

  protected override XUnit ShapeWidth => ((ShapeOffsetInfo) base.renderInfo.FormatInfo).LineWidth + this.lineFormatRenderer.GetWidth();

  /// <summary>
  /// Draws the filling first and the border last, so the border stays on top of the image.
  /// </summary>
  public override void Render() {
    base.RenderFilling();

    ShapeOffsetInfo formatInfo = (ShapeOffsetInfo) base.renderInfo.FormatInfo;
    Area contentArea = base.renderInfo.LayoutInfo.ContentArea;
    // The destination uses the content size in points stored during formatting, not the image's
    // own size, so the image is stretched to fit it.
    XRect destRect = new XRect(contentArea.X, contentArea.Y, formatInfo.LineWidth, formatInfo.Spacing);

    if (!this.imageFailed) {
      XImage image = null;
      try {
        // Right and Bottom serve as the width and height of the source rectangle:
        // CalcShapeContentSize leaves them at the full pixel size minus the cropped pixels.
        XRect sourceRect = new XRect(formatInfo.Left, formatInfo.Top, formatInfo.Right, formatInfo.Bottom);
        // The image is loaded again here rather than kept from formatting, and it is disposed in
        // the finally block after drawing.
        image = XImage.FromBitmapSource(EmbeddedResources.LoadBitmapSource(pictureShape.GetSourceName()));
        gfx.DrawImage(image, destRect, sourceRect, XGraphicsUnit.Point);
      }
      catch (Exception ex) {
        // A drawing failure is only traced; the border is still rendered below.
        Trace.TraceWarning(ex.ToString());
      }
      finally {
        image?.Dispose();
      }
    }

    base.RenderLine();
  }

  /// <summary>
  /// Loads the image, computes its content size and crop rectangle, and writes them to the format
  /// info; any failure ends up in the fallback sizing at the bottom.
  /// </summary>
  void CalcShapeContentSize() {
    Unit unit;
    XUnit width, height;

    ShapeOffsetInfo formatInfo = (ShapeOffsetInfo) base.renderInfo.FormatInfo;

    if (!this.imageFailed) {
      XImage image = null;

      // We try to resolve each shape-related exception in here and don't
      // throw it outside the function
      try {
        // Get the Image from the embedded resources.
        image = XImage.FromBitmapSource(EmbeddedResources.LoadBitmapSource(pictureShape.GetSourceName()));
      } catch (System.InvalidOperationException ex) {
        string message = ex.ToString();
        Trace.TraceWarning(message);
        imageFailed = true;
      }

      // A null image with no exception is treated the same as a failed load.
      if (image == null) {
        imageFailed = true;
      }
      else {
        try {
          unit = pictureShape.Width;
          width = (XUnit) unit.Point;
          unit = pictureShape.Height;
          height = (XUnit) unit.Point;
          // Marks whether width and height were given explicitly on the shape; when they were not,
          // the Width and Height values read above are replaced further down.
          bool widthSet = !pictureShape.IsNull(StringTable.Resolve(1922764977));
          bool heightSet = !pictureShape.IsNull(StringTable.Resolve(1922801421));

          // Save the picture size locally.
          XUnit contentWidth = width, contentHeight = height;
          double pixelWidth = image.PixelWidth, pixelHeight = image.PixelHeight;
          double horizontalResolution, verticalResolution;
          // When GetResolution returns a value it replaces the image's own resolution on both axes.
          bool resolutionSet = pictureShape.GetResolution() != null;

          // get horizontal resolution
          if (!resolutionSet) {
            horizontalResolution = image.HorizontalResolution;
          }
          else {
            horizontalResolution = (double) pictureShape.GetResolution();
          }

          // Natural size in points is pixels divided by dots per inch. For example, 300 × 150
          // pixels at 150 dpi gives 2 × 1 inches, which is 144 × 72 points.
          XUnit imageWidth = XUnit.FromInch(pixelWidth / horizontalResolution);

          // get vertical resolution
          if (!resolutionSet) {
            verticalResolution = image.VerticalResolution;
          }
          else {
            verticalResolution = (double) pictureShape.GetResolution();
          }

          XUnit imageHeight = XUnit.FromInch(pixelHeight / verticalResolution);

          // Consider the LockAspectRatio
          bool lockAspectRatio = pictureShape.GetLockAspectRatio() == null ? true : pictureShape.GetLockAspectRatio().Value;
          double heightScale = pictureShape.GetHeight() == null ? 0.0 : pictureShape.GetHeight().Value;
          double widthScale = pictureShape.GetWidth() == null ? 0.0 : pictureShape.GetWidth().Value;

          bool heightScaleSet = pictureShape.GetHeight() != null, widthScaleSet = pictureShape.GetWidth() != null;
          // The aspect ratio is preserved only when at most one scale factor is given. For
          // example, with the 144 × 72 point image, a set width of 72 points and no height, the
          // height becomes 72 / 144 × 72 = 36 points.
          if (lockAspectRatio && !(heightScaleSet && widthScaleSet)) {
            if (widthSet && !heightSet) {
              // scale the height
              contentHeight = XUnit.FromPoint((double) imageHeight / (double) imageWidth * (double) width);
            }
            else if (heightSet && !widthSet) {
              // scale the width
              contentWidth = XUnit.FromPoint((double) imageWidth / (double) imageHeight * (double) height);
            }
            else if (!heightSet && !widthSet) {
              // none of them is specified, choosing original size
              contentHeight = imageHeight;
              contentWidth = imageWidth;
            }

            // With the ratio locked, each scale factor multiplies both dimensions; only one of the
            // two can be set in this branch.
            if (heightScaleSet) {
              contentHeight = XUnit.FromPoint((double) contentHeight * heightScale);
              contentWidth = XUnit.FromPoint((double) contentWidth * heightScale);
            }

            if (widthScaleSet) {
              contentHeight = XUnit.FromPoint((double) contentHeight * widthScale);
              contentWidth = XUnit.FromPoint((double) contentWidth * widthScale);
            }
          }
          else {
            // Unlocked: any unset dimension takes the natural size, and each scale factor affects
            // only its own axis.
            if (!heightSet) {
              contentHeight = imageHeight;
            }
            if (!widthSet) {
              contentWidth = imageWidth;
            }

            if (heightScaleSet) {
              contentHeight = XUnit.FromPoint((double) contentHeight * heightScale);
            }
            if (widthScaleSet) {
              contentWidth = XUnit.FromPoint((double) contentWidth * widthScale);
            }
          }

          // The source rectangle starts as the whole image in pixels; cropping below moves its
          // origin and shrinks it.
          formatInfo.Right = (int) pixelWidth;
          formatInfo.Bottom = (int) pixelHeight;

          // consider the cropping property value. 
          if (pictureShape.GetPictureFormat() != null) {
            PictureFormat pictureFormat = pictureShape.GetPictureFormat();
            XUnit cropLeft = (XUnit) pictureFormat.CropLeft.Point;
            XUnit cropRight = (XUnit) pictureFormat.CropRight.Point;
            XUnit cropTop = (XUnit) pictureFormat.CropTop.Point;
            XUnit cropBottom = (XUnit) pictureFormat.CropBottom.Point;

            // top-left corner of cropped picture relative to origin
            formatInfo.Left = (int) (horizontalResolution * cropLeft.Inch);
            formatInfo.Top = (int) (verticalResolution * cropTop.Inch);

            // cropped picture size based on actual image dimension
            formatInfo.Right -= (int) (horizontalResolution * XUnit.FromPoint((double) cropLeft + (double) cropRight).Inch);
            formatInfo.Bottom -= (int) (verticalResolution * XUnit.FromPoint((double) cropTop + (double) cropBottom).Inch);

            // cropped picture size relative to the shape content area
            double horizontalScale = (double) contentWidth / (double) imageWidth;
            double verticalScale = (double) contentHeight / (double) imageHeight;
            cropLeft = XUnit.FromPoint(horizontalScale * cropLeft.Point);
            cropRight = XUnit.FromPoint(horizontalScale * cropRight.Point);
            cropTop = XUnit.FromPoint(verticalScale * cropTop.Point);
            cropBottom = XUnit.FromPoint(verticalScale * cropBottom.Point);
            contentHeight = XUnit.FromPoint((double) contentHeight - (double) cropTop - (double) cropBottom);
            contentWidth = XUnit.FromPoint((double) contentWidth - (double) cropLeft - (double) cropRight);
          }
          // If cropping or scaling leaves no positive area, the image is dropped and a 2.5 cm
          // square is used instead.
          if ((double) contentHeight <= 0d || (double) contentWidth <= 0d) {
            formatInfo.LineWidth = XUnit.FromCentimeter(2.5);
            formatInfo.Spacing = XUnit.FromCentimeter(2.5);
            this.imageFailed = true;
          }
          else {
            formatInfo.LineWidth = contentWidth;
            formatInfo.Spacing = contentHeight;
          }
        } catch (System.Exception ex) {
          Trace.TraceWarning(ex.ToString());
          imageFailed = true;
        } finally {
          image.Dispose();
        }
      }
    }

    // Fallback sizing: use the explicitly set width and height if present, otherwise 2.5 cm on
    // each side, so a failed image still takes space on the page.
    if (imageFailed) {
      if (!pictureShape.IsNull(StringTable.Resolve(1922764977))) {
        formatInfo.LineWidth = pictureShape.Width.Point;
      }
      else {
        formatInfo.LineWidth = XUnit.FromCentimeter(2.5);
      }

      if (!pictureShape.IsNull(StringTable.Resolve(1922801421))) {
        formatInfo.Spacing = pictureShape.Height.Point;
      }
      else {
        formatInfo.Spacing = XUnit.FromCentimeter(2.5);
      }
    }
  }
}
