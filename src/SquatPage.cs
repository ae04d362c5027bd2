/*
 * Lays out the single-leg squat report page: a left and a right squat figure stacked down the left
 * edge, two lines of intro text, and for each leg either a posture chart with its angle table or a
 * short not-estimated note. DrawBody reads every left and right series from the bundle first, then
 * gives each side's chart the other side's series as a comparison set. Everything drawn for the
 * right leg is shifted down by a fixed row height. The gender passed to the constructor is used
 * only by the two figure renderers.
 */
using Gallabex.Reports.Properties;
using Gallabex.BaseDataTypes;
using PdfSharp.Drawing;
using Gallabex.PostureAssessment;
using PdfSharp.Drawing.Layout;
using System.Globalization;

public sealed class SquatPage : ReportPage
{
  public const int PageNumber = 8;

  /// <summary>
  /// Kept only to hand to the SquatLeftFigure and SquatRightFigure renderers in DrawBody.
  /// </summary>
  private readonly Gender gender;
  
  public SquatPage(AssessmentBundle pAssessment, CultureInfo pCulture, string pLicencee, Gender pGender) : base(pAssessment, pCulture, pLicencee)
  {
    gender = pGender;
  }

  protected override string HeaderText
  {
    // The getter calls Localize on each read, so the header follows the page's Culture.
    get { return Localize(() => Resources.SingleLegSquatPage); }
  }

  protected override void DrawBody(XGraphics pGraphics, DrawContext pContext)
  {
    double imageRowIndent = 40;
    double imageX = imageRowIndent;
    double imageY = 95;
    // Extra gap between a figure's label and the figure, derived from the tick length so the two
    // scale together.
    double additionalImageHorizontalSpacing = 0.7 * ReportStyle.TickLength;
    // The label is drawn only when this mode is active, but the figure below is drawn regardless.
    // The label's anchor sits half a chart height plus the extra gap above the figure's point, at
    // imageY - 0.5 * ChartHeight - 0.7 * TickLength.
    if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.SquatLeft))
      XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(Culture), 
                                       pGraphics, 
                                       new XPoint(imageX, imageY - 0.5 * ReportStyle.ChartHeight - additionalImageHorizontalSpacing), 
                                       new XSize(ReportStyle.RightMargin, ReportStyle.TickLength),
                                       true);
    XGraphicsExtensions.DrawCentered(new SquatLeftFigure(Bundle, gender, Culture),
                                     pGraphics,
                                     new XPoint(imageX, imageY),
                                     new XSize(30, ReportStyle.ChartHeight),
                                     true);
    
    // The second row starts one chart height plus 10 below the first. If ChartHeight were 60, the
    // right figure would be placed at 95 + 60 + 10 = 165.
    double secondImageY = imageY + ReportStyle.ChartHeight + 10;
    if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.SquatRight))
      XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(Culture),
                                       pGraphics,
                                       new XPoint(imageX, secondImageY - 0.5 * ReportStyle.ChartHeight - additionalImageHorizontalSpacing),
                                       new XSize(ReportStyle.RightMargin, ReportStyle.TickLength),
                                       true);
    XGraphicsExtensions.DrawCentered(new SquatRightFigure(Bundle, gender, Culture),
                                     pGraphics,
                                     new XPoint(imageX, secondImageY),
                                     new XSize(30, ReportStyle.ChartHeight),
                                     true);

    // Both intro paragraphs sit in fixed boxes 200 wide and 30 high at x 65, stacked at y 30 and y
    // 60.
    GraphicsExtensions.DrawParagraph(pGraphics, ReportStyle.NormalLabelStyle, new XRect(65, 30, 200, 30), Localize(() => Resources.DoubleLegSquatPageTopText), XParagraphAlignment.Left);
    GraphicsExtensions.DrawParagraph(pGraphics, ReportStyle.NormalLabelStyle, new XRect(65, 60, 200, 30), Localize(() => Resources.SingleLegSquatPageMiddleText), XParagraphAlignment.Left);
    
    // The left series are all null when the bundle has no left-leg squat. Only leftKneeAngle
    // decides whether the left chart or the "not estimated" note is drawn.
    DataSeries<double> leftKneeAngle = Bundle.HasSquatLeft() ? Bundle.GetSquatLeft().GetAlignmentCheck().Value : null;
    DataSeries<double> leftFliAngle = Bundle.HasSquatLeft() ? Bundle.GetSquatLeft().ShoulderLeftMeasure().Value : null;
    DataSeries<double> leftRlAngle = Bundle.HasSquatLeft() ? Bundle.GetSquatLeft().ShoulderRightMeasure().Value : null;
    DataSeries<double> leftHipAngle = Bundle.HasSquatLeft() ? Bundle.GetSquatLeft().HipsMeasure().Value : null;

    // Right-side series are sign-flipped before plotting, so a right value of 12 is charted as
    // -12. Each is null when the bundle has no right-leg squat.
    DataSeries<double> rightKneeAngle = Bundle.HasSquatRight() ? Bundle.GetSquatRight().AlignmentChecker().Value.Map(v => -v) : null;
    DataSeries<double> rightFliAngle = Bundle.HasSquatRight() ? Bundle.GetSquatRight().ShoulderLeftMeasure().Value.Map(v => -v) : null;
    DataSeries<double> rightRlAngle = Bundle.HasSquatRight() ? Bundle.GetSquatRight().ShoulderRightMeasure().Value.Map(v => -v) : null;
    DataSeries<double> rightHipAngle = Bundle.HasSquatRight() ? Bundle.GetSquatRight().HipsMeasure().Value.Map(v => -v) : null;

    if (leftKneeAngle != null)
    {  
      // The left knee series goes in the first knee slot and null in the second. The right-side
      // series, which may all be null, go in as the comparison array.
      var hip = new PostureChart(Bundle,
                                 Culture,
                                 string.Empty,
                                 leftKneeAngle,
                                 null,
                                 leftFliAngle, leftRlAngle, leftHipAngle,
                                 116, 44,
                                 new DataSeries<double>[] { rightKneeAngle, rightFliAngle, rightRlAngle, rightHipAngle });
      // The chart and its table are drawn under translations, so their own coordinates are
      // relative to (123, 102) and (188, 77).
      hip.SetOffsetX(15);
      GraphicsExtensions.WithTranslation(pGraphics, 
                                         new XPoint(123, 102), 
                                         g => hip.Draw(g, pContext));
      var details = SquatAngleTable.ForSquatLeft(Bundle, Culture);
      GraphicsExtensions.WithTranslation(pGraphics,
                                         new XPoint(188, 77),
                                         g => details.Draw(g, pContext));
    }
    else
      DrawNoReportedValues(pGraphics,
                           new XRect(65, 89.5, 200, 40),
                           Localize(() => Resources.BiomechLeftLegStanceHeader));
    
    // This vertical shift is applied to every right-leg position. It is 3 less than the gap
    // between the two figure rows.
    double nextScalableYStart = ReportStyle.ChartHeight + 7;

    if (rightKneeAngle != null)
    {
      // Mirrors the left chart: null in the first knee slot, the sign-flipped right knee series in
      // the second, and the left series as the comparison array.
      var rightHip = new PostureChart(Bundle,
                                      Culture,
                                      string.Empty,
                                      null,
                                      rightKneeAngle,
                                      rightFliAngle, rightRlAngle, rightHipAngle,
                                      116, 44,
                                      new DataSeries<double>[] { leftKneeAngle, leftFliAngle, leftRlAngle, leftHipAngle });
      // The right chart shows labels only when no left chart was drawn, so a page with both charts
      // shows them once.
      rightHip.SetShowLabels(leftKneeAngle == null);
      rightHip.SetOffsetX(15);
      rightHip.SetOffsetY(-62);
      GraphicsExtensions.WithTranslation(pGraphics,
                                         new XPoint(123, 102 + nextScalableYStart),
                                         g => rightHip.Draw(g, pContext));
      var risk = SquatAngleTable.ForSquatRight(Bundle, Culture);
      GraphicsExtensions.WithTranslation(pGraphics,
                                         new XPoint(188, 77 + nextScalableYStart),
                                         g => risk.Draw(g, pContext));
    }
    else
      DrawNoReportedValues(pGraphics,
                           new XRect(65, 89.5 + nextScalableYStart, 200, 40),
                           Localize(() => Resources.BiomechRightLegStanceHeader));
  }
  
  /// <summary>
  /// Draws the bold title, then the localized not-estimated text in a box of the same size 8 units
  /// lower.
  /// </summary>
  private void DrawNoReportedValues(XGraphics pGraphics, XRect pRect, string pTitle)
  {
    GraphicsExtensions.DrawParagraph(pGraphics,
                                     ReportStyle.BoldLabelStyle,
                                     pRect,
                                     pTitle,
                                     XParagraphAlignment.Left);
    // XRect is a value type, so moving this copy leaves pRect unchanged.
    var secondRect = pRect;
    secondRect.Y += 8;
    GraphicsExtensions.DrawParagraph(pGraphics,
                                     ReportStyle.NormalLabelStyle,
                                     secondRect,
                                     Localize(() => Resources.BiomechNotEstimatedDetails),
                                     XParagraphAlignment.Left);
  }
}
