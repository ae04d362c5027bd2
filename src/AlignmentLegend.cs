/*
 * Draws a small localized legend for alignment: a bold heading centered above two rows, each
 * pairing a label with a sample line, solid green for aligned and red for misaligned.
 */
using System.Globalization;
using PdfSharp.Drawing;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;

internal sealed class AlignmentLegend : DrawableElement
{
    private readonly AssessmentBundle data;

    public AlignmentLegend(AssessmentBundle data, CultureInfo culture) : base(culture)
    {
        this.data = data;
    }

    public override void Draw(XGraphics graphics, DrawContext context)
    {
        GraphicsExtensions.DrawAlignedText(graphics, ReportStyle.BoldLabelStyle, -15, -5,
            Localize(() => Resources.Alignment), XStringAlignment.Center, XLineAlignment.Center);
        GraphicsExtensions.DrawAlignedText(graphics, ReportStyle.NormalLabelStyle, -12, 0,
            Localize(() => Resources.Aligned), XStringAlignment.Near, XLineAlignment.Center);
        GraphicsExtensions.DrawAlignedText(graphics, ReportStyle.NormalLabelStyle, -12, 5,
            Localize(() => Resources.Misaligned), XStringAlignment.Near, XLineAlignment.Center);
        // Each sample line runs from x -27 to -17, ending 5 units left of its label at x -12, and
        // takes that label's y (0 or 5) so line and text read as one row.
        GraphicsExtensions.DrawStyledLine(graphics, ReportStyle.SolidGreenLine, -27, 0, -17, 0);
        GraphicsExtensions.DrawStyledLine(graphics, ReportStyle.RedLine, -27, 5, -17, 5);
    }
}
