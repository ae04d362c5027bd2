/*
 * Abstract report overlay that places a plot around a template anchor and draws a point sequence,
 * its connecting lines and its centroid onto PDFsharp graphics. ApplyLayout reads the center,
 * spacing and radius from the template, and every drawing helper maps data coordinates through
 * GetPointLocation, whose scale comes from GetUnitScale. Layout has to run before drawing, since
 * GetUnitScale throws while spacing is still zero. The highlight and centroid flags are set from
 * outside and decide whether lines and the centroid dot appear.
 */
using System;
using System.Collections.Generic;

using PdfSharp.Drawing;

using Gallabex.IO.Xps;
using Gallabex.Lab.Properties;

internal abstract class PlotSeriesBase : ReportOverlayBase {
    protected PlotSeriesBase(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture, string templateName) : base(bundle, culture, templateName) {
    }

    #region FIELDS
    /// <summary>
    /// When true, GetPointLocation negates the scale, mirroring every point through the origin on
    /// both axes.
    /// </summary>
    protected bool isReversed;
    // centro del riquadro
    protected double originX;
    protected double originY;
    protected double spacing;
    protected double radius;
    #endregion

    #region PROPERTIES
    /// <summary>
    /// Refreshes the template, then gives the origin's height below the view box top as a fraction
    /// of the box height; originY 150, top 100 and height 200 give 0.25.
    /// </summary>
    public double GetRelativeY()
    {
        XRect bounds;

        ApplyTemplate();

        double centerY =
            originY;
        bounds = GetViewBox();
        double offset =
            centerY - bounds.Top;
        bounds = GetViewBox();
        double ratio =
            offset / bounds.Height;

        return ratio;
    }
    #endregion

    #region METHODS
    protected override void
        ApplyLayout
        ()
    {
        XPoint origin = GetAnchorPoint(StringTable.Resolve(1922765203));
        originX = origin.X;
        originY = origin.Y;
        spacing = GetAnchorValue(StringTable.Resolve(1922786188));
        radius = GetAnchorValue(StringTable.Resolve(1922786294));

        // The default returns true and loads a further template; a subclass that returns false
        // gets the empty-state drawing instead.
        if (ShouldDeferLayout()) {
            LoadTemplate(StringTable.Resolve(1922765214));
        } else {
            DrawEmptyState();
        }
    }

    #endregion

    #region VIRTUAL METHODS
    protected virtual bool ShouldDeferLayout() {
        return true;
    }

    #endregion

    public bool IsHighlighted() {
        bool result;

        PlotSeriesBase self = this;

        result = self.highlighted;
        return
            result;
    }

    bool highlighted;

    public void SetHighlighted(bool value) {
        highlighted = value;
    }

    public bool IsCentroidVisible() {
        bool result;

        PlotSeriesBase self = this;

        result = self.centroidVisible;
        return
            result;
    }

    bool centroidVisible;

    public void SetCentroidVisible(bool value) {
        centroidVisible = value;
    }

    protected void DrawMarker(XGraphics graphics) {
        DrawFailedExercisesOverlay(graphics, radius);
    }

    protected void DrawCircle(XGraphics graphics) {
        DrawNotEstimatedOverlay(graphics, originX, originY, radius);
    }

    protected void DrawPoints(XGraphics graphics,
        IReadOnlyList<Point2D> points) {
        double dotRadius;
        int i;
        double outerRadius;
        double innerRadius;
        double pixelSize;

        double scale =
            GetUnitScale();

        if (isReversed) scale = -scale;

        if (points == null || points.Count == 0)
            return;

        XSolidBrush brush = new XSolidBrush(
            ReportStyles.BodyColor);

        // One pixel at 90 per inch is 0.8 points, so plain dots get radius 0.75 and the first
        // point's discs 2 and 1, the white inner disc drawn last to leave a ring.
        pixelSize = XUnit.FromInch(1.0 / 90).Point;

        dotRadius = 0.9375 * pixelSize;
        {
            XSolidBrush
                innerBrush;
            // Starts at index 1 so the first point, drawn afterwards as a ring, lies on top of the
            // plain dots.
            for (i = 1; i < points.Count; i++) {
                XPoint location = GetPointLocation(points[i]);

                graphics.DrawEllipse(brush,
                    location.X - dotRadius, location.Y - dotRadius, 2 * dotRadius, 2 * dotRadius);
            }

            outerRadius = 2.5 * pixelSize;
            innerRadius = 1.25 * pixelSize;
            innerBrush =
                new XSolidBrush(XColor.FromArgb(
                    255,
                    255,
                    255));

            {
                XPoint first =
                    GetPointLocation(points[0]);

                graphics.DrawEllipse(brush,
                    first.X - outerRadius, first.Y - outerRadius, 2 * outerRadius, 2 * outerRadius);
                graphics.DrawEllipse(innerBrush,
                    first.X - innerRadius, first.Y - innerRadius, 2 * innerRadius, 2 * innerRadius);
            }
        }
    }

    /// <summary>
    /// Example: spacing 20 and head-top value 130 give scale 1, so point (3, -2) at origin (100,
    /// 200) lands at (103, 198).
    /// </summary>
    protected XPoint GetPointLocation(Point2D point) {
        double scale =
            isReversed ? -GetUnitScale() : GetUnitScale();

        XPoint location = new XPoint(
            originX + point.X * scale,
            originY + point.Y * scale);

        return location;
    }

    protected void DrawConnectingLines(XGraphics graphics,
        IReadOnlyList<Point2D> points) {
        int i;

        DashedStroke stroke;

        if (!IsHighlighted()) {
            return;
        }

        stroke = new DashedStroke {
            Color = XColors.LightGreen,
            Width = 0.2
        };

        // Joins consecutive points, then adds a closing segment from the last point back to the
        // first, so the outline is a closed polygon.
        for (i = 1; i < points.Count; i++) {
            DrawSegment(graphics,
                stroke,
                points[i - 1],
                points[i]);
        }

        DrawSegment(graphics, stroke, points[0], points[points.Count - 1]);
    }

    private void DrawSegment(XGraphics graphics,
        DashedStroke stroke,
        Point2D start,
        Point2D end) {
        XPoint startLocation = GetPointLocation(start);
        XPoint endLocation = GetPointLocation(end);

        GraphicsExtensions.DrawStyledLine(graphics, stroke,
            startLocation.X, startLocation.Y,
            endLocation.X, endLocation.Y);
    }

    protected void DrawCentroid(XGraphics graphics,
        IReadOnlyCollection<Point2D> points,
        XMatrix transform) {
        Point2D centroid;

        if (points == null || points.Count == 0) {
            return;
        }

        if (!IsCentroidVisible()) {
            return;
        }

        // The centroid is taken in data units and mapped to the page before the transform is
        // applied, so the transform works in page coordinates.
        centroid = points.Centroid();

        XPoint location =
            transform.
                Transform(
                GetPointLocation(centroid));

        // "mean tip location" graph
        GraphicsExtensions.DrawDot(graphics, ReportStyles.HighlightStroke,
            location.X, location.Y);
    }

    /// <summary>
    /// Divides spacing by the head-top value over 6.5; spacing 10 with head-top 65 gives 10 / 10 =
    /// 1. The zero-spacing ApplicationException is a type ShowUserError shows with its own message.
    /// </summary>
    protected double GetUnitScale() {
        if (this.spacing == 0) {
            throw new ApplicationException(StringTable.Resolve(1922786283));
        }
        double currentSize =
            GetBundle().GetStandStill().GetHeadTopValue().Value / 6.5D;
        double scale =
            this.spacing / currentSize;
        return
            scale;
    }
}
