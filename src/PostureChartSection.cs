using System.Globalization;

/// <summary>
/// Report block that draws the rotation markers centred in a LeftMargin-sized square at the origin,
/// then the legend.
/// </summary>
internal sealed class PostureChartSection: DrawableElement {
  private readonly Gallabex.PostureAssessment.AssessmentBundle bundle;
  private readonly double headerOffset = 5d;
  private readonly double rowSpacing = 4d;
  public PostureChartSection(Gallabex.PostureAssessment.AssessmentBundle a, CultureInfo s) : base(s) {
    bundle = a;
  }
  public override void Draw(PdfSharp.Drawing.XGraphics ra, DrawContext s) {
    PostureAnalyzer2 analyzer = bundle.GetStandStill();
    XGraphicsExtensions.DrawCentered(new AngleMarkers(analyzer.GetLowerBodyStanceCheck().Value, analyzer.GetShoulderStanceCheck().Value), ra, new PdfSharp.Drawing.XPoint(0d, 0d), new PdfSharp.Drawing.XSize(ReportStyle.LeftMargin, ReportStyle.LeftMargin), true);
    // The legend is drawn after the markers, so it paints over them where they overlap.
    DrawLegend(ra);
  }
  /// <summary>
  /// Two legend rows to the left of the origin: shoulders with a cyan solid swatch, pelvis with a
  /// red dashed swatch.
  /// </summary>
  private void DrawLegend(PdfSharp.Drawing.XGraphics ra) {
    // A LeftMargin of 40 gives @as = 20, the shoulder row at y = 25 and the pelvis row at y = 29.
    // Each swatch runs from x = -20 to -10, and its label starts at -8.
    double @as = ReportStyle.LeftMargin/2d;
    double by = @as + headerOffset;
    double @do = by + rowSpacing;
    // Labels are centred vertically on the same y as their swatch, so text and line share a
    // baseline row.
    GraphicsExtensions.DrawAlignedText(ra, ReportStyle.NormalLabelStyle, -@as + 12, by, Localize(() => Gallabex.Reports.Properties.Resources.ShouldersAxialRotation), PdfSharp.Drawing.XStringAlignment.Near, PdfSharp.Drawing.XLineAlignment.Center);
    GraphicsExtensions.DrawAlignedText(ra, ReportStyle.NormalLabelStyle, -@as + 12, @do, Localize(() => Gallabex.Reports.Properties.Resources.PelvicAxialRotation), PdfSharp.Drawing.XStringAlignment.Near, PdfSharp.Drawing.XLineAlignment.Center);
    GraphicsExtensions.DrawStyledLine(ra, ReportStyle.CyanLine, -@as, by, -@as + 10, by);
    GraphicsExtensions.DrawStyledLine(ra, ReportStyle.ThickRedDashedLine, -@as, @do, -@as + 10, @do);
  }
}
