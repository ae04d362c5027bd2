/*
 * Wraps PdfSharp XGraphics drawing around the program's style types. The transform helpers save
 * the graphics state, translate (and optionally scale), run a callback in that local space and
 * restore the state afterward. The shape helpers build a brush or pen from a style and return the
 * drawn bounding rectangle. The text helpers draw a string aligned at a point or wrap a paragraph
 * in a rectangle with XTextFormatter, and MeasureParagraph runs the same layout without drawing.
 */
using System;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;

internal static class GraphicsExtensions
{
    /// <summary>
    /// Translation is applied before scaling, so local points are scaled and then shifted: with a
    /// translation of (10,20) and scale 2, local (1,1) lands at (12,22).
    /// </summary>
    public static void WithScaledTranslation(this XGraphics xg, XPoint translateDoOnDocument, double scale, Action<XGraphics> action) {
        XGraphicsState orgLevel = xg.Save();
        xg.TranslateTransform(translateDoOnDocument.X, translateDoOnDocument.Y);
        xg.ScaleTransform(scale);
        action(xg);
        xg.Restore(orgLevel);
    }

    public static void WithTranslation(this XGraphics xg, XPoint translateDoOnDocument, Action<XGraphics> action) {
        XGraphicsState orgLevel = xg.Save();
        xg.TranslateTransform(translateDoOnDocument.X, translateDoOnDocument.Y);
        action(xg);
        xg.Restore(orgLevel);
    }

    public static T WithTranslationResult<T>(this XGraphics xg, XPoint translateDoOnDocument, Func<XGraphics, T> f) {
        XGraphicsState orgLevel = xg.Save();
        xg.TranslateTransform(translateDoOnDocument.X, translateDoOnDocument.Y);
        var r = f(xg);
        xg.Restore(orgLevel);
        return r;
    }

    /// <summary>
    /// The rectangle is centered on (x,y) with side 2*Radius, e.g. radius 3 at (10,10) gives
    /// (7,7,6,6), and is returned as the drawn bounds.
    /// </summary>
    public static XRect DrawDot(this XGraphics xg, DotStyle p, double x, double y) {
        var brush = new XSolidBrush(p.Color);
        var r = p.Radius * 2;
        var oval = new XRect(x - p.Radius, y - p.Radius, r, r);
        xg.DrawEllipse(brush, oval);

        return oval;
    }

    /// <summary>
    /// The pen is built from color and width only, so the stroke's DashStyle does not affect this
    /// circle.
    /// </summary>
    public static XRect DrawCircle(this XGraphics xg, DashedStroke no, double x, double y, double radius) {
        var pen = new XPen(no.Color, no.Width);
        var r = radius * 2;
        var oval = new XRect(x - radius, y - radius, r, r);
        xg.DrawEllipse(pen, oval);
        return oval;
    }

    public static XPen CreatePen(this DashedStroke no) {
        var xp = new XPen(no.Color, no.Width);
        // When DashStyle is null the pen keeps XPen's default dash style.
        if (no.DashStyle != null) xp.DashStyle = no.DashStyle.Value;
        return xp;
    }

    public static XFont CreateFont(this ColorLabelStyle no) {
        var fontStyle = XFontStyleEx.Regular;
        // Label is used as the font family name, and the Bold flag is added whenever IsVisible is
        // true.
        if (no.IsVisible) fontStyle |= XFontStyleEx.Bold;
        var opt = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default);
        return new XFont(no.Label, no.Size, fontStyle, opt);
    }


    public static void DrawStyledLine(this XGraphics xg, DashedStroke no, double x1, double y1, double x2, double y2) {
        // A fresh pen is built from the stroke on each call.
        xg.DrawLine(no.CreatePen(), x1, y1, x2, y2);
    }

    public static void DrawAlignedText(this XGraphics xg, ColorLabelStyle no, double x, double y, String text, XStringAlignment hor, XLineAlignment ver) {
        var font = no.CreateFont();
        var brush = new XSolidBrush(no.Color);
        // The alignments place the text relative to the anchor (x,y) instead of treating it as the
        // top-left corner.
        var sf = new XStringFormat { Alignment = hor, LineAlignment = ver };
        xg.DrawString(text, font, brush, x, y, sf);
    }

    public static void DrawParagraph(this XGraphics xg, ColorLabelStyle no, XRect outer, String text, XParagraphAlignment hor) {
        var font = no.CreateFont();
        var brush = new XSolidBrush(no.Color);

        var tf = new XTextFormatter(xg) { Alignment = hor, Font = font, LayoutRectangle = outer };

        tf.DrawString(text, font, brush, outer);
    }

    public static void MeasureParagraph(this XGraphics xg, ColorLabelStyle no, XRect outer, String text, XParagraphAlignment hor, out XRect realSize, out bool stringDidNotFit) {
        var font = no.CreateFont();
        var tf = new XTextFormatter(xg) { Alignment = hor, Font = font, LayoutRectangle = outer };
        // The layout uses the same font, alignment and rectangle as DrawParagraph, and the
        // measured size and overflow flag come back through the out parameters.
        tf.MeasureString(text, font, outer, XStringFormats.TopLeft, out realSize, out stringDidNotFit);
    }

    private static XPoint CurveToXPoint(this Point2D p) {
        // X and Y are copied into an XPoint.
        return new XPoint(p.X, p.Y);
    }
}
