/*
 * Draws the body of the double-leg squat report page: an exercise label shown only in two-leg
 * squat mode, a squat figure, two localized text blocks, a posture chart of knee, shoulder and hip
 * measures, and a squat angle table. The gender given to the constructor is kept only to build the
 * figure, and every element is placed at fixed page coordinates inside DrawBody.
 */
using System;
using System.Windows;

using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

using Gallabex.BaseDataTypes;
using Gallabex.Reports.Properties;
using Gallabex.PostureAssessment;

public sealed class DoubleLegSquatPage : ReportPage
{
  public const int PageNumber = 7;

  private readonly Gender _gender;

  public DoubleLegSquatPage(AssessmentBundle ass, System.Globalization.CultureInfo ci, string id, Gender gender)
    : base(ass, ci, id)
  {
    _gender = gender;
  }

  protected override string HeaderText => Localize(() => Resources.DoubleLegSquatPage);

  protected override void DrawBody(XGraphics gfx, DrawContext pageLayout)
  {
    var topy = 40.0;
    var left = 35.0;
    var width = 40.0;
    // The label's centre is placed this far above topy, so it sits over the figure drawn at topy.
    var imgHeight = 0.7 * ReportStyle.LabelOffset;

    // Only the label depends on the mode; the figure, text and charts are drawn whether or not it
    // is active.
    if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.SquatTwoLegs)) {
      XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(Culture), gfx, new XPoint(left + 0.5 * width, topy - imgHeight), new XSize(ReportStyle.BottomMargin, ReportStyle.LabelOffset), true);
    }

    XGraphicsExtensions.DrawFitted(new SquatFigure(Bundle, _gender, Culture), gfx, new XRect(left, topy, width, ReportStyle.ChartWidth), true);

    GraphicsExtensions.DrawParagraph(gfx,
      ReportStyle.NormalLabelStyle,
      new XRect(95, 30, 150, 30),
      Localize(() => Resources.DoubleLegSquatPageTopText),
      XParagraphAlignment.Left);
    GraphicsExtensions.DrawParagraph(gfx,
      ReportStyle.NormalLabelStyle,
      new XRect(95, 60, 150, 30),
      Localize(() => Resources.DoubleLegSquatPageMiddleText),
      XParagraphAlignment.Left);

    // Right-side knee and shoulder values are negated through Map, while left-side and hips values
    // pass through unchanged.
    var squatAngleDiagramModel = new PostureChart(
      Bundle, Culture, string.Empty, Bundle.GetSquat().LeftKneeDistance().Value, Bundle.GetSquat().RightKneeDistance().Value.Map(x => -x),
      Bundle.GetSquat().ShoulderLeftMeasure().Value, Bundle.GetSquat().ShoulderRightMeasure().Value.Map(x => -x),
      Bundle.GetSquat().HipsMeasure().Value, 81, 60, Array.Empty<DataSeries<double>>());
    squatAngleDiagramModel.SetFlipped(true);

    // The chart draws in its own coordinates, with the origin moved to this point for the call.
    GraphicsExtensions.WithTranslation(gfx, new XPoint(135.5, 117), g => squatAngleDiagramModel.Draw(g, pageLayout));

    var diag = SquatAngleTable.ForSquat(Bundle, Culture);
    GraphicsExtensions.WithTranslation(gfx, new XPoint(185, 85), g => diag.Draw(g, pageLayout));
  }
}
