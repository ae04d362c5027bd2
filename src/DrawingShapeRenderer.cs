/*
 * Sizes and draws a picture-backed custom shape for MigraDoc's PDF rendering. TRACE is defined so
 * the Trace.TraceWarning calls that log swallowed exceptions are compiled in. Format first runs
 * ComputeShapeSize, which reads the picture's natural size through GetMargins. It then applies
 * explicit sizes, aspect locking, scale factors, cropping and maximum limits, and stores the box
 * in the ShapeRectInfo as LineWidth (width) and Spacing (height), with the source crop rectangle
 * in Left/Top/Right/Bottom. Render draws the source layout into that box and then the outline;
 * once sizing has failed, useFallback makes Render draw only the outline at an explicit or 2.5 cm
 * size.
 */
#define TRACE

using System;
using System.Diagnostics;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;
using PdfSharp.Drawing;

/// <summary>
/// Rendert MigraDoc <see cref="CustomShape"/>-Instanzen im PDF-Dokument.
/// </summary>
public sealed class DrawingShapeRenderer : CustomShapeRenderer
{
    /// <summary>
    /// Kept with its concrete type so the source, crop, scale and limit accessors are reachable,
    /// while the base keeps the same shape as its generic shape.
    /// </summary>
    private PictureCustomShape pictureShape;
    /// <summary>
    /// Set during ComputeShapeSize when there is no source, when a source call throws, or when the
    /// computed size is zero or negative. Nothing resets it to false, so once set it stays set for
    /// later Format calls on this renderer.
    /// </summary>
    private bool useFallback;

    /// <summary>
    /// Creates fresh render info for the shape, so its format info starts empty until Format fills
    /// it.
    /// </summary>
    internal DrawingShapeRenderer(XGraphics gfx, PictureCustomShape shape, FieldInfos fieldInfos)
        : base(gfx, shape, fieldInfos)
    {
        this.pictureShape = shape;
        this.renderInfo = new CustomShapeRenderInfo(base.shape);
    }

    /// <summary>
    /// Takes the render info from the caller instead of creating a new one.
    /// </summary>
    internal DrawingShapeRenderer(XGraphics gfx, PictureCustomShape shape, RenderInfo renderInfo, FieldInfos fieldInfos)
        : base(gfx, renderInfo, fieldInfos)
    {
        this.pictureShape = shape;
    }

    public override void Format(Area area, FormatInfo previousFormatInfo)
    {
        ShapeRectInfo formatInfo = (ShapeRectInfo)this.renderInfo.FormatInfo;
        // The box is computed before base formatting runs, so the format info already holds
        // LineWidth and Spacing at that point.
        this.ComputeShapeSize();
        base.Format(area, previousFormatInfo);
    }

    /// <summary>
    /// Outer size is the picture box plus the outline width; e.g. a 100 pt high box with a 1 pt
    /// line gives 101 pt.
    /// </summary>
    protected override XUnit ShapeHeight => (double)((ShapeRectInfo)this.renderInfo.FormatInfo).Spacing + (double)this.lineFormatRenderer.GetWidth();
    protected override XUnit ShapeWidth => (double)((ShapeRectInfo)this.renderInfo.FormatInfo).LineWidth + (double)this.lineFormatRenderer.GetWidth();

    public override void Render()
    {
        MigraDoc.Rendering.Area contentArea = this.renderInfo.LayoutInfo.ContentArea;
        XUnit x = contentArea.X;
        XUnit y = contentArea.Y;
        ShapeRectInfo formatInfo = (ShapeRectInfo)this.renderInfo.FormatInfo;
        // The picture's target box starts at the content area's origin, with LineWidth as its
        // width and Spacing as its height.
        XRect boundingBox = new XRect(x.Point, y.Point, formatInfo.LineWidth.Point, formatInfo.Spacing.Point);

        // The picture is drawn only without fallback and with a source; the outline below is drawn
        // in every case.
        if (!useFallback && this.pictureShape.GetSource() != null)
        {
            try
            {
                // Left/Top hold the crop offsets and Right/Bottom the remaining picture extent,
                // both set in ComputeShapeSize.
                XRect sourceXRect = new XRect(formatInfo.Left, formatInfo.Top, formatInfo.Right, formatInfo.Bottom);
                this.pictureShape.GetSource().DrawLayout(base.gfx, sourceXRect, boundingBox);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failing picture still gets its
                // outline.
                Trace.TraceWarning(ex.ToString());
            }
        }

        base.RenderLine();
    }

    private void ComputeShapeSize()
    {
        ShapeRectInfo formatInfo = (ShapeRectInfo)this.renderInfo.FormatInfo;
        if (this.pictureShape.GetSource() == null)
        {
            useFallback = true;
        }

        XUnit pictureWidth = default;
        XUnit pictureHeight = default;
        if (!useFallback)
        {
            try
            {
                // The two outputs are used below as the picture's natural width and height.
                this.pictureShape.GetSource().GetMargins(out pictureWidth, out pictureHeight);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.ToString());
                useFallback = true;
            }
        }

        if (!useFallback)
        {
            try
            {
                XUnit shapeWidth = this.pictureShape.Width.Point;
                XUnit shapeHeight = this.pictureShape.Height.Point;
                // Each flag is true when IsNull reports the resolved key as set; the same keys
                // pick explicit sizes again in the fallback block.
                bool isInWidth = !this.pictureShape.IsNull(StringTable.Resolve(1922764977));
                bool isInHeight = !this.pictureShape.IsNull(StringTable.Resolve(1922801421));
                XUnit usedWidth = shapeWidth;
                XUnit usedHeight = shapeHeight;

                // An unset aspect lock counts as locked. Missing scale factors default to 0, but
                // they are only applied when HasValue is true.
                bool lockAspectRatio = this.pictureShape.GetLockAspectRatio() ?? true;
                double scaleHeight = this.pictureShape.GetHeight() ?? 0d;
                double scaleWidth = this.pictureShape.GetWidth() ?? 0d;
                bool hasScaleHeight = this.pictureShape.GetHeight().HasValue;
                bool hasScaleWidth = this.pictureShape.GetWidth().HasValue;

                // Locked sizing applies unless both scale factors are set. Example: a 200×100
                // picture with only width 50 set gives height 100/200×50 = 25. With both sizes set
                // they are used as given, and with neither the natural size is used.
                if (lockAspectRatio && !(hasScaleHeight & hasScaleWidth))
                {
                    if (isInWidth && !isInHeight)
                    {
                        usedHeight = (double)pictureHeight / (double)pictureWidth * (double)shapeWidth;
                    }
                    else if (isInHeight && !isInWidth)
                    {
                        usedWidth = (double)pictureWidth / (double)pictureHeight * (double)shapeHeight;
                    }
                    else if (!isInHeight && !isInWidth)
                    {
                        usedHeight = pictureHeight;
                        usedWidth = pictureWidth;
                    }

                    // In the locked branch a scale factor multiplies both dimensions, which keeps
                    // the ratio; e.g. 0.5 turns 200×100 into 100×50.
                    if (hasScaleHeight)
                    {
                        usedHeight = (double)usedHeight * scaleHeight;
                        usedWidth = (double)usedWidth * scaleHeight;
                    }

                    if (hasScaleWidth)
                    {
                        usedHeight = (double)usedHeight * scaleWidth;
                        usedWidth = (double)usedWidth * scaleWidth;
                    }
                }
                else
                {
                    // Unlocked: each missing dimension takes the natural size and each scale
                    // factor affects only its own axis, so the proportions can change.
                    if (!isInHeight)
                        usedHeight = pictureHeight;

                    if (!isInWidth)
                        usedWidth = pictureWidth;

                    if (hasScaleHeight)
                        usedHeight = (double)usedHeight * scaleHeight;

                    if (hasScaleWidth)
                        usedWidth = (double)usedWidth * scaleWidth;
                }

                // The source rectangle starts as the whole picture in its own units.
                formatInfo.Left = 0;
                formatInfo.Top = 0;
                formatInfo.Right = pictureWidth.Point;
                formatInfo.Bottom = pictureHeight.Point;

                if (this.pictureShape.GetPictureFormat() != null)
                {
                    PictureFormat cropInfo = this.pictureShape.GetPictureFormat();
                    XUnit leftCrop = cropInfo.CropLeft.Point;
                    XUnit rightCrop = cropInfo.CropRight.Point;
                    XUnit topCrop = cropInfo.CropTop.Point;
                    XUnit bottomCrop = cropInfo.CropBottom.Point;

                    // With crop values, e.g. a 200-wide picture cropped 20 left and 30 right, Left
                    // becomes 20 and Right becomes 200 − 50 = 150.
                    formatInfo.Left = leftCrop.Point;
                    formatInfo.Top = topCrop.Point;
                    formatInfo.Right -= leftCrop.Point + rightCrop.Point;
                    formatInfo.Bottom -= topCrop.Point + bottomCrop.Point;

                    // Crops are in picture units, so they are scaled by the shown-to-natural ratio
                    // of each axis before being subtracted. Example: 200 wide shown at 100 gives
                    // 0.5, crops 20/30 become 10/15, and the width becomes 75.
                    double usedScale = (double)usedWidth / (double)pictureWidth;
                    double shapeScale = (double)usedHeight / (double)pictureHeight;

                    leftCrop = usedScale * (double)leftCrop;
                    rightCrop = usedScale * (double)rightCrop;
                    topCrop = shapeScale * (double)topCrop;
                    bottomCrop = shapeScale * (double)bottomCrop;

                    usedHeight = (double)usedHeight - (double)topCrop - (double)bottomCrop;
                    usedWidth = (double)usedWidth - (double)leftCrop - (double)rightCrop;
                }

                // A non-positive result, such as crops larger than the picture, switches to
                // fallback; the fallback block below then replaces this 2.5 cm size with explicit
                // sizes where they are set.
                if ((double)usedHeight <= 0 || (double)usedWidth <= 0)
                {
                    formatInfo.LineWidth = XUnit.FromCentimeter(2.5);
                    formatInfo.Spacing = XUnit.FromCentimeter(2.5);
                    useFallback = true;
                }
                else
                {
                    // The width limit counts only when positive; under aspect lock the height
                    // shrinks by the same ratio. Example: 300×150 with a limit of 200 gives
                    // 200×100.
                    Unit? maxWidth = this.pictureShape.GetWidthUnit();
                    if (maxWidth.HasValue && (float)maxWidth.Value > 0f)
                    {
                        if ((double)usedWidth > maxWidth.Value.Point)
                        {
                            if (lockAspectRatio)
                            {
                                usedHeight = (double)usedHeight * (maxWidth.Value.Point / (double)usedWidth);
                            }

                            usedWidth = maxWidth.Value.Point;
                        }
                    }

                    // The height limit is checked after the width limit, so it can shrink a width
                    // that was already limited.
                    Unit? maxHeight = this.pictureShape.GetHeightUnit();
                    if (maxHeight.HasValue && (float)maxHeight.Value > 0f)
                    {
                        if ((double)usedHeight > maxHeight.Value.Point)
                        {
                            if (lockAspectRatio)
                            {
                                usedWidth = (double)usedWidth * (maxHeight.Value.Point / (double)usedHeight);
                            }

                            usedHeight = maxHeight.Value.Point;
                        }
                    }

                    // Width goes to LineWidth and height to Spacing, the pairing that ShapeWidth,
                    // ShapeHeight and Render read back.
                    formatInfo.LineWidth = usedWidth;
                    formatInfo.Spacing = usedHeight;
                }
            }
            catch (Exception ex)
            {
                // Any exception during sizing is logged and leads to the fallback size.
                Trace.TraceWarning(ex.ToString());
                useFallback = true;
            }
        }

        // Fallback size per dimension: the explicit Width or Height when its key is set, otherwise
        // 2.5 cm.
        if (useFallback)
        {
            if (!this.pictureShape.IsNull(StringTable.Resolve(1922764977)))
            {
                formatInfo.LineWidth = this.pictureShape.Width.Point;
            }
            else
            {
                formatInfo.LineWidth = XUnit.FromCentimeter(2.5);
            }

            if (!this.pictureShape.IsNull(StringTable.Resolve(1922801421)))
            {
                formatInfo.Spacing = this.pictureShape.Height.Point;
                return;
            }

            formatInfo.Spacing = XUnit.FromCentimeter(2.5);
            return;
        }
    }
}
