using System.Windows;
using System.Windows.Media;

internal sealed class OverlayRenderer2: PlotSeriesBase
{
    protected override bool ShouldDeferLayout() => GetBundle().IsAvailable();


    bool ShouldDrawMarker()
    {
        if (ReportOverlayBase.HasReportableFailures(GetBundle().GetFailures()))
            return true;

        return !GetBundle().IsAvailable();
    }


    protected override void DrawContent(PdfSharp.Drawing.XGraphics gx)
    {
        // Without an available bundle only the circle is drawn and the result is never read.
        if (!ShouldDeferLayout())
        {
            DrawCircle(gx);
            return;
        }

        // Reached only after availability was confirmed, so the marker depends on reportable
        // failures.
        if (ShouldDrawMarker())
        {
            DrawMarker(gx);
        }

        DrawPoints(gx, GetBundle().GetResult().GetPointSet().Value.GetPoints());
        DrawConnectingLines(gx, GetBundle().GetResult().GetLines());
    }


    protected override void DrawOverlay(PdfSharp.Drawing.XGraphics gx, PdfSharp.Drawing.XMatrix m)
    {
        // GetResult is only read once availability is confirmed.
        if (!GetBundle().IsAvailable())
            return;

        DrawCentroid(gx, GetBundle().GetResult().GetPointSet().Value.GetPoints(), m);
    }
}
