/*
 * Draws an SVG element tree onto a PdfSharp XGraphics surface. RenderChildren walks an element's
 * children and skips non-visual, invisible and display-none ones. It offers each remaining element
 * to the shape renderers in turn; each renderer returns false when its cast gives null, and an
 * element no renderer takes throws NotSupportedException. Groups recurse through RenderChildren.
 * Each renderer wraps its drawing in EnterTransform and LeaveTransform, so an element's transforms
 * apply to it and its descendants and are undone afterwards.
 */
using System;
using System.Runtime.CompilerServices;
using PdfSharp.Drawing;
using Svg;
using Svg.Transforms;

internal sealed class SvgPdfRenderer
{
    /// <summary>
    /// Every render call draws onto this one surface, and its graphics state is saved and restored
    /// around each transformed element.
    /// </summary>
    readonly XGraphics cont;

    public SvgPdfRenderer(XGraphics cont)
    {
        this.cont = cont;
    }

    public bool IsDisplayed(SvgVisualElement e)
    {
        string disp = e.Display;

        // The comparison is case-sensitive, so only the exact value "none" hides an element; null
        // or empty counts as displayed.
        return string.IsNullOrEmpty(disp) || disp != "none";
    }

    public void RenderChildren(SvgElement g)
    {
        foreach (SvgElement item in g.Children)
        {
            SvgVisualElement tvis = item as SvgVisualElement;

            if (tvis == null)
            {
                continue;
            }

            if (tvis.Visible && this.IsDisplayed(tvis))
            {
                // The || chain stops at the first renderer that accepts the element, so each
                // element is drawn at most once.
                if
                (
                    !(this.RenderEllipse(tvis as SvgEllipse) || this.RenderCircle(tvis as SvgCircle) || this.RenderRectangle(tvis as SvgRectangle) || this.RenderPath(tvis as SvgPath) || this.RenderGroup(tvis as SvgGroup))
                )
                {
                    throw new NotSupportedException(StringTable.Resolve(1922792983) + tvis.GetType().Name + StringTable.Resolve(1922793081));
                }
            }
        }
    }

    public bool RenderGroup(SvgGroup g)
    {
        if (g == null)
        {
            return false;
        }

        XGraphicsState lastSb = this.EnterTransform(g);
        this.RenderChildren(g);
        this.LeaveTransform(lastSb);

        return true;
    }

    XGraphicsState EnterTransform(SvgElement e)
    {
        // A null result tells LeaveTransform there is nothing to restore, so Save and Restore stay
        // paired only when the transform was changed.
        if (e.Transforms == null || e.Transforms.Count == 0)
        {
            return null;
        }

        // The state is saved before any multiplication, so Restore brings back exactly the
        // transform in force before this element.
        XGraphicsState lastSb = this.cont.Save();

        foreach (SvgTransform item in e.Transforms)
        {
            // The six elements are the affine matrix in the order m11, m12, m21, m22, offset x,
            // offset y, passed unchanged to XMatrix. The transforms are multiplied in list order.
            float[] el = item.Matrix.Elements;
            this.cont.MultiplyTransform(new XMatrix(el[0], el[1], el[2], el[3], el[4], el[5]));
        }

        return lastSb;
    }

    void LeaveTransform(XGraphicsState lastSb)
    {
        if (lastSb == null)
        {
            return;
        }

        this.cont.Restore(lastSb);
    }

    public bool RenderEllipse(SvgEllipse e)
    {
        if (e == null)
        {
            return false;
        }

        XGraphicsState lastSb = this.EnterTransform(e);
        // The bounding box comes from centre and radii using their raw numeric values, with no
        // unit conversion: cx 10 and rx 4 give x 6 and width 8.
        float x = e.CenterX.Value - e.RadiusX.Value;
        float y = e.CenterY.Value - e.RadiusY.Value;
        float width = e.RadiusX.Value * 2;
        float height = e.RadiusY.Value * 2;
        XPen pen = SvgPdfExtensions.CreatePen(e);
        XBrush brs = SvgPdfExtensions.GetBrush(e);

        // The overload is chosen by whether a stroke pen, a fill brush, or both are present; with
        // neither, nothing is drawn.
        if (pen == null && brs != null)
        {
            this.cont.DrawEllipse(brs, x, y, width, height);
        }
        else if (pen != null)
        {
            if (brs == null)
            {
                this.cont.DrawEllipse(pen, x, y, width, height);
            }
            else
            {
                this.cont.DrawEllipse(pen, brs, x, y, width, height);
            }
        }

        // Restoring after the draw keeps this element's transforms from reaching the siblings
        // drawn after it.
        this.LeaveTransform(lastSb);

        return true;
    }

    public bool RenderCircle(SvgCircle e)
    {
        if (e == null)
        {
            return false;
        }

        XGraphicsState lastSb = this.EnterTransform(e);
        // The box is that of an ellipse with equal radii: cx 10, cy 5 and r 3 give a 6 by 6 box at
        // (7, 2).
        float x = e.CenterX.Value - e.Radius.Value;
        float y = e.CenterY.Value - e.Radius.Value;
        float width = e.Radius.Value * 2;
        float height = e.Radius.Value * 2;
        XPen pen = SvgPdfExtensions.CreatePen(e);
        XBrush brs = SvgPdfExtensions.GetBrush(e);

        if (pen == null && brs != null)
        {
            this.cont.DrawEllipse(brs, x, y, width, height);
        }
        else if (pen != null)
        {
            if (brs == null)
            {
                this.cont.DrawEllipse(pen, x, y, width, height);
            }
            else
            {
                this.cont.DrawEllipse(pen, brs, x, y, width, height);
            }
        }

        this.LeaveTransform(lastSb);

        return true;
    }

    public bool RenderRectangle(SvgRectangle e)
    {
        if (e == null)
        {
            return false;
        }

        XGraphicsState lastSb = this.EnterTransform(e);
        XRect rect = new XRect(e.X, e.Y, e.Width, e.Height);
        XPen pen = SvgPdfExtensions.CreatePen(e);
        XBrush brs = SvgPdfExtensions.GetBrush(e);

        if (pen == null && brs != null)
        {
            this.cont.DrawRectangle(brs, rect);
        }
        else if (pen != null)
        {
            if (brs == null)
            {
                this.cont.DrawRectangle(pen, rect);
            }
            else
            {
                this.cont.DrawRectangle(pen, brs, rect);
            }
        }

        this.LeaveTransform(lastSb);

        return true;
    }

    public bool RenderPath(SvgPath e)
    {
        if (e == null)
        {
            return false;
        }

        XGraphicsState lastSb = this.EnterTransform(e);
        // The geometry is built before the pen and brush are resolved and is shared by all three
        // draw overloads below.
        XGraphicsPath pat = GetP(e);
        XPen pen = SvgPdfExtensions.CreatePen(e);
        XBrush brs = SvgPdfExtensions.GetBrush(e);

        if (pen == null && brs != null)
        {
            this.cont.DrawPath(brs, pat);
        }
        else if (pen != null)
        {
            if (brs == null)
            {
                this.cont.DrawPath(pen, pat);
            }
            else
            {
                this.cont.DrawPath(pen, brs, pat);
            }
        }

        this.LeaveTransform(lastSb);

        return true;
    }

    static XGraphicsPath GetP(SvgPath path)
    {
        // The fill mode is taken from the element, so overlapping subpaths follow the element's
        // fill rule when the path is filled.
        XGraphicsPath result = new XGraphicsPath
        {
            FillMode = SvgPdfExtensions.GetFillMode(path)
        };

        var sm = new SvgPathBuilder(result);
        sm.AppendSegments(path.PathData);

        return result;
    }
}
