/*
 * Translates SVG element styling into PdfSharp drawing objects: fill mode, line cap, line join,
 * pen, brush, arc sweep, points and colours. The three style getters resolve Inherit by recursing
 * to the parent element and return a fixed default once that chain reaches null. CreatePen and
 * GetBrush build on those getters and on GetColor, which folds element opacity, stroke or fill
 * opacity and colour-server opacity into the alpha channel.
 */
using System;
using System.Linq;
using Svg;
using Svg.Pathing;
using PdfSharp.Drawing;
using System.Windows.Media;

static class SvgPdfExtensions
{
    /// <summary>
    ///     ブラシの塗り詰め方
    /// </summary>
    public static XFillMode GetFillMode(this SvgVisualElement se)
    {
        // A null element ends an inheritance walk, so Alternate (even-odd) is the result at the
        // top of the chain.
        if (se == null) return XFillMode.Alternate;

        switch (se.FillRule)
        {
            case SvgFillRule.EvenOdd:
                return XFillMode.Alternate;
            case SvgFillRule.NonZero:
                return XFillMode.Winding;
            case SvgFillRule.Inherit:
                // A parent that is not a SvgVisualElement casts to null, and the recursion then
                // returns the default above.
                return (se.Parent as SvgVisualElement).GetFillMode();
            default:
                throw new ArgumentOutOfRangeException(StringTable.Resolve(1922793147));
        }
    }

    /// <summary>
    ///     線端の書式
    /// </summary>
    public static XLineCap GetLineCap(this SvgVisualElement se)
    {
        if (se == null) return XLineCap.Flat;

        switch (se.StrokeLineCap)
        {
            case SvgStrokeLineCap.Round:
                return XLineCap.Round;
            case SvgStrokeLineCap.Square:
                return XLineCap.Square;
            case SvgStrokeLineCap.Butt:
                return XLineCap.Flat;
            case SvgStrokeLineCap.Inherit:
                return (se.Parent as SvgVisualElement).GetLineCap();
            default:
                throw new ArgumentOutOfRangeException(StringTable.Resolve(1922793132));
        }
    }

    /// <summary>
    ///     線結合の書式
    /// </summary>
    public static XLineJoin GetLineJoin(this SvgVisualElement se)
    {
        if (se == null) return XLineJoin.Miter;

        switch (se.StrokeLineJoin)
        {
            case SvgStrokeLineJoin.Round:
                return XLineJoin.Round;
            case SvgStrokeLineJoin.Bevel:
                return XLineJoin.Bevel;
            case SvgStrokeLineJoin.Miter:
                return XLineJoin.Miter;
            case SvgStrokeLineJoin.Inherit:
                return (se.Parent as SvgVisualElement).GetLineJoin();
            default:
                throw new ArgumentOutOfRangeException(StringTable.Resolve(1922793112));
        }
    }

    /// <summary>
    ///     Creates xpen from svgpen
    /// </summary>
    public static XPen CreatePen(this SvgVisualElement se)
    {
        // There is no pen when the stroke is absent or set to none, so callers must handle a null
        // result.
        if (se == null || se.Stroke == null || se.Stroke == SvgPaintServer.None) return null;

        var xpen = new XPen(se.Stroke.GetColor(se.Opacity * se.StrokeOpacity), se.StrokeWidth)
        {
            DashOffset = se.StrokeDashOffset,
            LineCap = se.GetLineCap(),
            LineJoin = se.GetLineJoin(),
            MiterLimit = se.StrokeMiterLimit
        };

        if (se.StrokeDashArray != null && se.StrokeDashArray.Count > 0)
        {
            var width = se.StrokeWidth.Value;

            // XPen dash lengths are multiples of the stroke width. A width at or near zero is
            // replaced by 1, so the lengths pass through unscaled instead of dividing by zero.
            if (width <= float.Epsilon) width = 1;

            // Each entry is clamped to the range 0 to 1e6. For example, a dash of 6 at width 2
            // gives 3, and a negative dash gives 0.
            xpen.DashPattern = se.StrokeDashArray
                .Select(p => Math.Max(0, Math.Min(1e6, p.Value / width))).ToArray();
        }

        return xpen;
    }

    /// <summary>
    ///     Creates xbrush from svgbrush
    /// </summary>
    public static XBrush GetBrush(this SvgVisualElement se)
    {
        // As with the pen, a missing fill or a fill of none yields null, not a transparent brush.
        if (se == null || se.Fill == null || se.Fill == SvgPaintServer.None) return null;

        var brush = new XSolidBrush(se.Fill.GetColor(se.Opacity * se.FillOpacity));

        return brush;
    }

    /// <summary>
    ///     Converts sweepdirection
    /// </summary>
    public static XSweepDirection GetSweepDirection(this SvgArcSweep a)
    {
        switch (a)
        {
            case SvgArcSweep.Negative:
                return XSweepDirection.Counterclockwise;
            case SvgArcSweep.Positive:
                return XSweepDirection.Clockwise;
        }
        throw new ArgumentOutOfRangeException(StringTable.Resolve(1922793091));
    }

    /// <summary>
    ///     Converts core point
    /// </summary>
    public static XPoint ToXPoint(this System.Drawing.PointF p)
    {
        return new XPoint(p.X, p.Y);
    }

    /// <summary>
    ///     Converts core color
    /// </summary>
    public static XColor GetColor(this SvgPaintServer p, float opacity)
    {
        // Opacity is clamped to 0..1 first. Any server that is not a SvgColourServer yields
        // transparent.
        opacity = Math.Max(0, Math.Min(1, opacity));
        var svgColor = p as SvgColourServer;
        if (svgColor == null) return XColors.Transparent;
        // Alpha is the colour's alpha times the clamped opacity times the server's opacity,
        // truncated: 255 × 0.5 × 1 gives 127.
        return XColor.FromArgb(
            (int) (svgColor.Colour.A * opacity * svgColor.Opacity),
            svgColor.Colour.R,
            svgColor.Colour.G,
            svgColor.Colour.B);
    }
}
