using PdfSharp.Drawing;
using System;
using System.Windows.Threading;

/// <summary>
/// Draws two angle marker lines through an anchor point of a report graphic.
/// </summary>
internal sealed class AngleMarkers : GraphicElement
{
    private readonly double measuredAngle;
    private readonly double referenceAngle;

    /// <summary>
    /// Initializes a new instance of the <see cref="AngleMarkers"/> class.
    /// </summary>
    public AngleMarkers(double measuredAngle, double referenceAngle) : base(ReportStyles.ReportHeader)
    {
        this.measuredAngle = measuredAngle;
        this.referenceAngle = referenceAngle;
    }

    /// <inheritdoc/>
    protected override void ApplyLayout()
    {
        LoadTemplate(StringTable.Resolve(1922765214));
    }

    /// <inheritdoc/>
    protected override void DrawOverlay(XGraphics graphics, XMatrix transform)
    {
        var anchor = transform.Transform(GetAnchorPoint(StringTable.Resolve(1922765203)));

        // The reference line is drawn first so the measured dashed line paints over it where they
        // overlap.
        DrawMarker(graphics, anchor, referenceAngle, ReportStyle.CyanLine);
        DrawMarker(graphics, anchor, measuredAngle, ReportStyle.ThickRedDashedLine);
    }

    private void DrawMarker(XGraphics graphics, XPoint anchor, double angle, DashedStroke stroke)
    {
        // Only the anchor goes through the transform; this half length does not, so the marker
        // stays 30 units long whatever the scale. Angles are in radians: 0 draws from (X-15, Y) to
        // (X+15, Y).
        double halfLength = 15.0;
        GraphicsExtensions.DrawStyledLine(graphics, stroke, anchor.X - halfLength * Math.Cos(angle), anchor.Y - halfLength * Math.Sin(angle), anchor.X + halfLength * Math.Cos(angle), anchor.Y + halfLength * Math.Sin(angle));
    }
}
