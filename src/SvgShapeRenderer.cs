/*
 * Draws an SVG image as a MigraDoc shape in a PDF, loading it from an embedded resource named by a
 * picture shape. Format calls CalculateSize, which loads the document once and works out the
 * output size from the shape's width, height, scale, aspect lock and cropping. It stores that size
 * in the format info's LineWidth and Spacing, along with a crop box in viewBox units. Render then
 * maps that crop box onto the content area by transforms and draws the document between the
 * filling and the border. A load or sizing failure sets _failed, which stops later drawing and
 * makes the size fall back to the shape's own dimensions or 2.5 cm.
 */
using System;
using System.Diagnostics;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using Svg;
using MigraDoc.DocumentObjectModel.Shapes;

public sealed class SvgShapeRenderer : CustomShapeRenderer
{
    internal SvgShapeRenderer(XGraphics gfx, PictureShape shape, FieldInfos fieldInfos) : base(gfx, shape, fieldInfos)
    {
        _shape = shape;
        // Only this constructor creates its own render info, built from the base class's shape;
        // the other constructor takes an existing one.
        renderInfo = new CustomShapeRenderInfo2(this.shape);
    }

    internal SvgShapeRenderer(XGraphics gfx, PictureShape shape, RenderInfo renderInfo, FieldInfos fieldInfos) : base(gfx, renderInfo, fieldInfos)
    {
        _shape = shape;
    }

    //Format.
    public override void Format(Area area, FormatInfo previousFormatInfo)
    {
        var ri = (ExtendedShapeFormat) renderInfo.FormatInfo;
        // Runs before base.Format so that the LineWidth and Spacing values read by ShapeWidth and
        // ShapeHeight are already set.
        CalculateSize();

        base.Format(area, previousFormatInfo);
    }

    //Height.
    protected override XUnit ShapeHeight
    {
        // Height is the computed SVG height held in Spacing plus the border line width; ShapeWidth
        // pairs LineWidth with the border width the same way.
        get { return ((ExtendedShapeFormat) renderInfo.FormatInfo).Spacing + lineFormatRenderer.GetWidth(); }
    }

    protected override XUnit ShapeWidth
    {
        get { return ((ExtendedShapeFormat) renderInfo.FormatInfo).LineWidth + lineFormatRenderer.GetWidth();}
    }

    //Get svg document.
    private void GetSVGDocument()
    {
        // Loads at most once: a cached document or an earlier failure skips the load, so a bad
        // resource is not retried.
        if (!_failed && _svgDocument == null)
        {
            try
            {
                using (var stream = EmbeddedResources.GetResourceStream(_shape.GetFileName()))
                {
                    _svgDocument = SvgDocument.Open<SvgDocument>(stream);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught here; other exception types from
                // opening the stream reach the caller.
                Trace.TraceWarning(ex.ToString());
                _failed = true;
            }
        }
    }

    //Render svg shape.
    public override void Render()
    {
        // Filling is drawn first and the border last, so the SVG sits between them; drawing errors
        // are logged and swallowed so that RenderLine still runs.
        RenderFilling();

        GetSVGDocument();
        if (!_failed)
        {
            var renderInfo = (ExtendedShapeFormat)base.renderInfo.FormatInfo;
            var contentArea = base.renderInfo.LayoutInfo.ContentArea;

            //Calculate the desired position and size on page.
            var dstRect = new XRect(contentArea.X, contentArea.Y, renderInfo.LineWidth, renderInfo.Spacing);

            //Render
            try
            {
                //Calculate the clip rectangle.
                var clipRect = new XRect(renderInfo.Left, renderInfo.Top, renderInfo.Right, renderInfo.Bottom);

                // The transforms compose so that the viewBox point (clip Left, clip Top) lands on
                // the content area's corner and the clip extent stretches to the stored size. For
                // example, a clip left of 20 and width 200 drawn into 100 pt shifts by -20 units
                // and scales by 0.5. Right and Bottom hold the cropped extent, so they act as
                // width and height here.
                var gstate = gfx.Save();
                try
                {

                //Translate to position on page.
                gfx.TranslateTransform(dstRect.Left, dstRect.Top);

                //Scale the shape.
                gfx.ScaleTransform(dstRect.Width / clipRect.Width, dstRect.Height / clipRect.Height);

                //Translate to cutting area
                gfx.TranslateTransform(-clipRect.Left, -clipRect.Top);

                //Draw.
                SvgDocumentExtensions.DrawDocument(gfx, _svgDocument);
                }
                finally
                {
                    // Restoring in finally keeps the transforms out of later drawing even when
                    // DrawDocument throws.
                    gfx.Restore(gstate);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.ToString());
            }
        }

        RenderLine();
    }

    //Calculate shape size.
    private void CalculateSize()
    {
        var ri = (ExtendedShapeFormat) renderInfo.FormatInfo;

        GetSVGDocument();
        if (!_failed)
        {
            try
            {
                XUnit shapeWidth = _shape.Width.Point;
                XUnit shapeHeight = _shape.Height.Point;

                bool widthNotSet = _shape.IsNull("Width");
                bool heightNotSet = _shape.IsNull("Height");

                XUnit scaledHeight = shapeHeight, scaledWidth = shapeWidth;

                var svgRect = SvgDocumentExtensions.GetViewBoxRect(_svgDocument);
                // scaleFactor counts SVG units per inch, since dividing the viewBox size by it
                // gives inches. For example, a 192-unit width at 96 gives 2 in, or 144 pt.
                var scaleFactor = SvgDocumentExtensions.GetSizeInPoints(_svgDocument);

                var inchWidh = XUnit.FromInch((svgRect.Width / scaleFactor.X));
                var inchHeight = XUnit.FromInch((svgRect.Height / scaleFactor.Y));

                // An unset aspect lock counts as locked.
                var lockAspectRatio = _shape.GetLockAspectRatio() ?? true;

                double scaleX = _shape.GetWidth().HasValue ? _shape.GetWidth().Value : 0.0, scaleY = _shape.GetHeight().HasValue ? _shape.GetHeight().Value : 0.0;
                bool hasScaleHeight = _shape.GetHeight().HasValue;
                bool hasScaleWidth = _shape.GetWidth().HasValue;

                // The locked branch runs only when at most one scale factor is set; with both set,
                // each axis is scaled independently in the else branch.
                if (lockAspectRatio && !(hasScaleHeight && hasScaleWidth))
                {
                    if (!widthNotSet && heightNotSet)
                    {
                        // set height from width keeping the aspect ratio
                        scaledHeight = (XUnit)(((double)inchHeight / inchWidh) * shapeWidth);
                    }
                    else if (!heightNotSet && widthNotSet)
                    {
                        // set width from height keeping the aspect ratio
                        scaledWidth = (XUnit)(((double)inchWidh / inchHeight) * shapeHeight);
                    }
                    else if (heightNotSet && widthNotSet)
                    {
                        // With neither dimension set, the natural SVG size is used; with both set,
                        // they are kept as given even when locked.
                        scaledHeight = inchHeight;
                        scaledWidth = inchWidh;
                    }

                    // In the locked branch, a single scale factor multiplies both axes and keeps
                    // the ratio. For example, a 2 in by 1 in SVG with Width 100 pt gives 100 by 50
                    // pt, and a height scale of 2 makes it 200 by 100 pt.
                    if (hasScaleHeight)
                    {
                        scaledHeight = (XUnit)((double)scaledHeight * scaleY);
                        scaledWidth = (XUnit)((double)scaledWidth * scaleY);
                    }
                    if (hasScaleWidth)
                    {
                        scaledHeight = (XUnit)((double)scaledHeight * scaleX);
                        scaledWidth = (XUnit)((double)scaledWidth * scaleX);
                    }
                }
                else
                {
                    // When unlocked, missing dimensions take the natural size and each scale
                    // factor changes only its own axis.
                    if (heightNotSet)
                        scaledHeight = inchHeight;
                    if (widthNotSet)
                        scaledWidth = inchWidh;

                    if (hasScaleHeight)
                    {
                        scaledHeight = (XUnit) ((double)scaledHeight * scaleY);
                    }
                    if (hasScaleWidth)
                    {
                        scaledWidth = (XUnit) ((double)scaledWidth * scaleX);
                    }
                }

                // The crop box defaults to the whole viewBox; Right and Bottom store its width and
                // height rather than its far edges.
                ri.Left = ri.Top = 0.0;
                ri.Right = svgRect.Width;
                ri.Bottom = svgRect.Height;
                if (_shape.GetPictureFormat() != null)
                {
                    PictureFormat cropping = _shape.GetPictureFormat();
                    XUnit left = cropping.CropLeft.Point;
                    XUnit right = cropping.CropRight.Point;
                    XUnit top = cropping.CropTop.Point;
                    XUnit bottom = cropping.CropBottom.Point;

                    //Calculate cutting area.
                    ri.Left = scaleFactor.X * left.Inch;
                    // Crop margins are given in points; they are turned into inches and then into
                    // viewBox units with scaleFactor, and both opposite margins shrink the extent.
                    ri.Top = scaleFactor.Y * top.Inch;
                    ri.Right = ri.Right - scaleFactor.X * ((XUnit)(left + right)).Inch;
                    ri.Bottom = ri.Bottom - scaleFactor.Y * ((XUnit)(top + bottom)).Inch;

                    //Scale the cropping amount.
                    double scaleWidthFactor = (double)scaledWidth / inchWidh;
                    // Crop margins refer to the natural size, so they are scaled by the ratio of
                    // output size to natural size before being subtracted. For example, a natural
                    // 144 pt drawn at 288 pt turns a 36 pt left crop into 72 pt.
                    double scaleHeightFactor = (double)scaledHeight / inchHeight;
                    left = (XUnit)((left) * scaleWidthFactor);
                    right = (XUnit)((right) * scaleWidthFactor);
                    top = (XUnit)((top) * scaleHeightFactor);
                    bottom = (XUnit)((bottom) * scaleHeightFactor);

                    //Substract the cropping amount.
                    scaledHeight = (XUnit)(scaledHeight - top - bottom);
                    scaledWidth = (XUnit)(scaledWidth - left - right);
                }

                //Use scaled size.
                if (scaledHeight <= 0 || scaledWidth <= 0)
                {
                    // A non-positive result, such as crops larger than the image, sets _failed.
                    // Render then skips the SVG, and the fallback block below replaces these 2.5
                    // cm values with the shape's own size where it is set.
                    ri.LineWidth = XUnit.FromCentimeter(2.5);
                    ri.Spacing = XUnit.FromCentimeter(2.5);
                    _failed = true;
                }
                else
                {
                    ri.LineWidth = scaledWidth;
                    ri.Spacing = scaledHeight;
                }

            }
            catch (Exception ex)
            {
                // Any sizing error is logged and handled like a load failure.
                Trace.TraceWarning(ex.ToString());
                _failed = true;
            }
        }

        //Could not determine size from SVG file, use defaults in MigraDOC file.
        if (_failed)
        {
            // This fallback runs after load failures as well as sizing ones, since GetSVGDocument
            // may already have set _failed.
            if (!_shape.IsNull("Width"))
                ri.LineWidth = _shape.Width.Point;
            else
                ri.LineWidth = XUnit.FromCentimeter(2.5);
            if (!_shape.IsNull("Height"))
                ri.Spacing = _shape.Height.Point;
            else
                ri.Spacing = XUnit.FromCentimeter(2.5);
        }
    }

    /// <summary>
    /// Kept as a PictureShape to read its file name, size, scale, aspect and crop settings.
    /// </summary>
    private PictureShape _shape;
    /// <summary>
    /// Set once loading or sizing fails and never cleared, so every later CalculateSize and Render
    /// call skips the SVG.
    /// </summary>
    private bool _failed;
    /// <summary>
    /// Cached after the first successful load and reused by CalculateSize and Render.
    /// </summary>
    private SvgDocument _svgDocument;
}
