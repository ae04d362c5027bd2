using PdfSharp.Drawing;

internal sealed class PostureSummaryRenderer : PlotSeriesBase
{
    public PostureSummaryRenderer(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.ReportHeader)
    {
    }

    /// <inheritdoc/>
    protected override void DrawContent(XGraphics gfx)
    {
        // Plots only the fixed body points from the bundle's side bend.
        this.DrawPoints(gfx, this.GetBundle().GetSideBend().GetRightAnklePoint().Value.GetValues());
    }
}
