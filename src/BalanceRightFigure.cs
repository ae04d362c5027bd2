/*
 * Draws the right-leg balance figure for a report in two passes. DrawContent draws only a circle
 * when the bundle has no right balance. Otherwise it draws an optional marker, the profile points
 * and lines joining the items. DrawOverlay then adds the profile's centroid through the supplied
 * transform, and draws nothing when there is no data.
 */
using PdfSharp.Drawing;

internal sealed class BalanceRightFigure : PlotSeriesBase
{
    public BalanceRightFigure(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.ReportHeader)
    {
    }

    protected override bool ShouldDeferLayout()
    {
        return GetBundle().HasBalanceRight();
    }

    private bool ShouldDrawMarker()
    {
        if (ReportOverlayBase.HasReportableFailures(GetBundle().GetBalanceRightFailures()))
        {
            return true;
        }
        return !GetBundle().HasBalanceRight();
    }

    protected override void DrawContent(XGraphics g)
    {
        // Without a right-leg balance only the circle is drawn.
        if (!ShouldDeferLayout())
        {
            DrawCircle(g);
            return;
        }
        // This point is reached only when data is present, so here the marker depends on
        // reportable failures alone.
        if (ShouldDrawMarker())
        {
            DrawMarker(g);
        }
        DrawPoints(g, GetBundle().GetBalanceRight().GetProfile().Value.GetValues());
        DrawConnectingLines(g, GetBundle().GetBalanceRight().GetItems());
    }

    protected override void DrawOverlay(XGraphics g, XMatrix transform)
    {
        if (!GetBundle().HasBalanceRight())
        {
            return;
        }
        DrawCentroid(g, GetBundle().GetBalanceRight().GetProfile().Value.GetValues(), transform);
    }
}
