using PdfSharp.Drawing;

internal sealed class PostureSummaryRenderer : PlotSeriesBase
{
    /// <inheritdoc/>
    protected override void RenderContent(XGraphics gfx)
    {
        // Plots only the fixed body points from the bundle's pose settings.
        this.DrawPoints(gfx, this.GetBundle().GetPoseSettings().GetFixedBodyPoints().Value.GetValues());
    }
}
