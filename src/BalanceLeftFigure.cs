/*
 * Renders the left-balance plot for a report page from the assessment bundle. Without left-balance
 * data it draws only a circle. Otherwise it plots the profile values as points, joins the items
 * with lines and adds a marker when failures are reportable, and the overlay pass draws the
 * profile's centroid using the supplied transform.
 */
using System.Windows;
using System.Windows.Media;

internal sealed class BalanceLeftFigure: PlotSeriesBase
{
    public BalanceLeftFigure(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.ReportHeader)
    {
    }

    protected override bool ShouldDeferLayout() => GetBundle().HasBalanceLeft();


    bool ShouldDrawMarker()
    {
        if (ReportOverlayBase.HasReportableFailures(GetBundle().GetBalanceLeftFailures()))
            return true;

        return !GetBundle().HasBalanceLeft();
    }


    protected override void DrawContent(PdfSharp.Drawing.XGraphics gx)
    {
        if (!ShouldDeferLayout())
        {
            DrawCircle(gx);
            return;
        }

        // Left-balance data is present on this path, so ShouldDrawMarker's fallback returns false
        // and the marker depends only on reportable failures.
        if (ShouldDrawMarker())
        {
            DrawMarker(gx);
        }

        DrawPoints(gx, GetBundle().GetBalanceLeft().GetProfile().Value.GetValues());
        DrawConnectingLines(gx, GetBundle().GetBalanceLeft().GetItems());
    }


    protected override void DrawOverlay(PdfSharp.Drawing.XGraphics gx, PdfSharp.Drawing.XMatrix m)
    {
        if (!GetBundle().HasBalanceLeft())
            return;

        DrawCentroid(gx, GetBundle().GetBalanceLeft().GetProfile().Value.GetValues(), m);
    }
}
