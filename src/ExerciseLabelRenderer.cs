/// <summary>
/// Draws one text box showing the display name of ExerciseMode.Easy in the culture given at
/// construction, and reports the report's top and bottom margins. DrawLayout maps the source
/// rectangle onto the target rectangle with a translate, scale, translate matrix. It applies that
/// matrix only for the drawing and restores the graphics state in a finally block, so the transform
/// never leaks to later drawing on the same page.
/// </summary>
internal sealed class ExerciseLabelRenderer : IPageLayout {
    readonly System.Globalization.CultureInfo selectedCulture;

    public ExerciseLabelRenderer(System.Globalization.CultureInfo culture) {
        selectedCulture = culture;
    }

    void IPageLayout.DrawLayout(PdfSharp.Drawing.XGraphics gfx, PdfSharp.Drawing.XRect source, PdfSharp.Drawing.XRect target) {
        // Moves the source origin to zero, scales to the target size, then moves to the target
        // origin. Example: source (0,0,100,50) and target (10,20,200,100) give scale 2 and 2, so
        // the source corner (100,50) becomes (200,100) and then (210,120).
        var transform = PdfSharp.Drawing.XMatrix.Identity;
        transform.TranslateAppend(-source.Left, -source.Top);
        var scaleX = target.Width / source.Width;
        var scaleY = target.Height / source.Height;
        transform.ScaleAppend(scaleX, scaleY);
        transform.TranslateAppend(target.Left, target.Top);

        // Save and Restore bracket the transform so that even an exception in rendering leaves the
        // caller's state intact.
        var state = gfx.Save();
        try {
            gfx.MultiplyTransform(transform);
            RenderContentCore(gfx);
        }
        finally {
            gfx.Restore(state);
        }
    }

    void RenderContentCore(PdfSharp.Drawing.XGraphics gfx) {
        string text = EnumHelper.GetEnumDisplayName(Gallabex.BaseDataTypes.ExerciseMode.Easy, selectedCulture);
        double relativeX = 0.5;
        double relativeY = 0.5;
        double topFactor = 0.5;
        PdfSharp.Drawing.XUnit topMargin = ReportStyles.TopMargin;
        // Half of the top and bottom margins are passed along with the full margins, the gaps and
        // the line spacing.
        double scaledTop = topFactor * topMargin.Point;
        double bottomFactor = 0.5;
        PdfSharp.Drawing.XUnit bottomMargin = ReportStyles.BottomMargin;

        double scaledBottom = bottomFactor * bottomMargin.Point;
        PdfSharp.Drawing.XUnit top = ReportStyles.TopMargin;

        double topPoints = top.Point;
        PdfSharp.Drawing.XUnit unit = ReportStyles.BottomMargin;
        double bottomPoints = unit.Point;
        unit = ReportStyles.LeftMargin;
        double leftPoints = unit.Point;
        unit = ReportStyles.RightMargin;
        double rightPoints = unit.Point;
        unit = ReportStyles.ColumnGap;
        double columnGap = unit.Point;
        unit = ReportStyles.LineSpacing;
        double lineSpacing = unit.Point;
        unit = ReportStyles.GapWidth;
        DiagramPainter.DrawTextBox(gfx, text, relativeX, relativeY, scaledTop, scaledBottom, topPoints, bottomPoints, leftPoints, rightPoints, columnGap, lineSpacing, unit.Point, null, ReportStyles.CreateAccentBrush(), ReportStyles.CreateWhiteMarkerStyle());
    }

    void IPageLayout.GetMargins(out PdfSharp.Drawing.XUnit top, out PdfSharp.Drawing.XUnit bottom) {
        top = ReportStyles.TopMargin;
        bottom = ReportStyles.BottomMargin;
    }
}
