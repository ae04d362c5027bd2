/*
 * Draws the report page for the two-legged standing balance assessment. DrawBody places at fixed
 * page coordinates: an optional exercise label, a gender figure, a duration sentence, and a
 * posture chart of the stand-still face view profile. It also places explanatory paragraphs, the
 * value table from DrawCommonContent, and a centre-of-mass figure with its legend. All values come
 * from the bundle's stand-still face view, and all texts come from localized resources.
 */
using System;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;

/// <summary>
/// Report page for the two legged standing balance assessment
/// </summary>
public sealed class StandingBalanceBilateralPage : ReportPage
{
    public const int PageNumber = 4;

    private readonly Gender gender;

    public StandingBalanceBilateralPage(AssessmentBundle assessmentBundle, System.Globalization.CultureInfo language, string imagesFolder, Gender gender)
        : base(assessmentBundle, language, imagesFolder)
    {
        this.gender = gender;
    }

    protected override string HeaderText => Localize(() => Resources.StandingBalanceBilateralPage);

    protected override void DrawBody(XGraphics gfx, DrawContext context)
    {
        // Image size and positions derive from the report's tick length and fixed page
        // coordinates.
        double imageSize = 0.2 * ReportStyle.TickLength;

        double imageTop = 30;
        double imageLeft = 28;
        double abovePlatformWidth = 30;

        // In two-leg mode the gender figure moves down by imageSize + tick, and the label is
        // centred in the freed space. Its centre is at 30 + imageSize + tick − imageSize −
        // 0.5·tick, which is 30 + 0.5·tick.
        if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.BalanceTwoLegs))
        {
            imageTop += imageSize + ReportStyle.TickLength;

            XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(Culture), gfx, new XPoint(imageLeft + (0.5 * abovePlatformWidth), imageTop - imageSize - (0.5 * ReportStyle.TickLength)), new XSize(ReportStyle.RightMargin, ReportStyle.TickLength), true);
        }

        XGraphicsExtensions.DrawFitted(new GraphicElement(ReportStyles.GenderLabelFor(this.gender)), gfx,
            new XRect(imageLeft, imageTop, abovePlatformWidth, ReportStyle.ChartHeight), true);

        // The pose signal's duration is rounded to whole seconds for the sentence; e.g. 29.6 s
        // prints as 30.
        double resultHeight = Bundle.GetStandStillFaceView().PoseSignal().Value.DurationSeconds();
        string resultValueLabelLeft = String.Format(Localize(() => Resources.StandingBalanceBilateralPageTopTextFormat), (int)Math.Round(resultHeight));

        GraphicsExtensions.DrawParagraph(gfx, ReportStyle.NormalLabelStyle, new XRect(73, 30, 130, 10), resultValueLabelLeft,
             XParagraphAlignment.Left);

        var faceView = Bundle.GetStandStillFaceView();
        // One magnitude over both Y and X values, so both chart axes share one scale.
        double maxMagnitude = PostureChartDrawable.MaxMagnitude(
            faceView.GetProfile().Value.GetValues().Select(point => point.Y),
            faceView.GetProfile().Value.GetValues().Select(point => point.X));
        // Y values are passed before X, and the second entry before the first.
        var chart = new PostureChartDrawable(Bundle, Culture, String.Empty,
            faceView.GetProfile().Value.Map<double>(point => point.Y), faceView.GetProfile().Value.Map<double>(point => point.X), faceView.GetSecondEntry().Value, faceView.GetFirstEntry().Value,
            maxMagnitude, 180, 44);
        chart.SetIsForwardView(true);

        // The chart draws in its own coordinates, shifted to (163, 67) on the page.
        GraphicsExtensions.WithTranslation(gfx, new XPoint(163, 67), g => chart.Draw(g, context));

        GraphicsExtensions.DrawParagraph(gfx, ReportStyle.NormalLabelStyle, new XRect(73, 109, 130, 30), Localize(() => Resources.StandingBalanceBilateralPageMiddleText),
            XParagraphAlignment.Left);

        // The table sits between the middle text (from y 109) and the bottom text (at y 170).
        DrawCommonContent(gfx);

        GraphicsExtensions.DrawParagraph(gfx, ReportStyle.NormalLabelStyle, new XRect(73, 170, 130, 10), Localize(() => Resources.StandingBalanceBilateralPageBottomText),
            XParagraphAlignment.Left);

        var comDirectionRender = new BalanceBothLegsFigure(Bundle, Culture);
        comDirectionRender.SetCaptionsEnabled(false);
        comDirectionRender.SetCentroidVisible(true);
        XGraphicsExtensions.DrawCentered(comDirectionRender, gfx, new XPoint(40, 150), new XSize(ReportStyle.LeftMargin, ReportStyle.LeftMargin), true);

        GraphicsExtensions.DrawAlignedText(gfx, ReportStyle.NormalLabelStyle, 40, 175, Localize(() => Resources.CenterOfMass), XStringAlignment.Center, XLineAlignment.Center);

        // The dot and its label form a legend under the centre-of-mass figure.
        GraphicsExtensions.DrawDot(gfx, ReportStyles.HighlightStroke, 31.5, 180);
        GraphicsExtensions.DrawAlignedText(gfx, ReportStyle.NormalLabelStyle, 34, 179.5, Localize(() => Resources.NetPosition), XStringAlignment.Near, XLineAlignment.Center);
    }

    /// <summary>
    /// A table under the middle text: the weight distribution score and the sway envelope of the
    /// two-legged stance in square centimetres.
    /// </summary>
    private void DrawCommonContent(XGraphics gfx)
    {
        var faceView = Bundle.GetStandStillFaceView();

        // Weight distribution is rounded to an integer. Sway envelope is the total value × 10000
        // with one decimal, e.g. 0.00123 becomes 12.3.
        DrawValueTable(gfx, 73, 141, new double[] { 60, 20 }, Localize(() => Resources.BilateralStance),
            new[] { Localize(() => Resources.WeightDistribution), Localize(() => Resources.SwayEnvelope) },
            new[] { ((int)Math.Round(faceView.Score())).ToString(Culture), (faceView.GetTotalValue() * 10000.0).ToString("0.0", Culture) });
    }
}
