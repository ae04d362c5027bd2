/*
 * Draws the unilateral standing balance page as two rows, left leg at y 110 and right leg at y
 * 165. Each row has an optional exercise label, a foot figure with its centroid shown, and either
 * a posture chart with a value table or a not-estimated header. Both charts get one arrow offset,
 * the larger of the two legs' profile magnitudes, so they are drawn against the same value. The
 * left leg's sideways values and first entry are negated before charting, while the right leg's
 * are used as they are.
 */
using System.Globalization;
using System.Linq;

using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using Gallabex.Reports.Properties;

public sealed partial class BalancePage : ReportPage
{
    public const int PageNumber = 5;

    private readonly Gender patientGender;

    public BalancePage(AssessmentBundle assessmentBundle, CultureInfo cultureInfo, string reportImagesFolderPath, Gender patientGender)
        : base(assessmentBundle, cultureInfo, reportImagesFolderPath)
    {
        this.patientGender = patientGender;
    }

    protected override string HeaderText
    {
        get { return Localize(() => Resources.StandingBalanceUnilateralPage); }
    }

    protected override void DrawBody(XGraphics gfx, DrawContext progress)
    {
        // This is how far a leg's figure moves down when its exercise label is drawn above it.
        var imageHeight = 0.7 * ReportStyle.TickLength;
        var footImageX = 40.0;
        var firstY = 110.0;
        // With the left balance mode active, firstY becomes 110 + imageHeight, and the label is
        // centred at firstY minus half the top margin minus imageHeight, which puts it above the
        // shifted figure.
        if (this.Bundle.IsModeActive(AssessmentBundle.AssessmentMode.BalanceLeft))
        {
            firstY += imageHeight;
            XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(this.Culture), gfx, new XPoint(footImageX, firstY - 0.5 * ReportStyle.TopMargin - imageHeight), new XSize(ReportStyle.RightMargin, ReportStyle.TickLength), true);
        }
        var starsLeftImage = new BalanceLeftFigure(this.Bundle, this.Culture);
        starsLeftImage.SetCentroidVisible(true);
        XGraphicsExtensions.DrawCentered(starsLeftImage, gfx, new XPoint(footImageX, firstY), new XSize(ReportStyle.LeftMargin, ReportStyle.TopMargin), true);
        // The center-of-mass legend is drawn once, at the fixed y 135 between the two rows.
        DrawCenterOfMass(gfx, footImageX, 135);

        // The right row starts 55 units below the left row, matching the chart translations at y
        // 110 and 165 further down.
        var secondY = 165.0;
        if (this.Bundle.IsModeActive(AssessmentBundle.AssessmentMode.BalanceRight))
        {
            secondY += imageHeight;
            XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(this.Culture), gfx, new XPoint(footImageX, secondY - 0.5 * ReportStyle.TopMargin - imageHeight), new XSize(ReportStyle.RightMargin, ReportStyle.TickLength), true);
        }
        var starsRightImage = new BalanceRightFigure(this.Bundle, this.Culture);
        starsRightImage.SetCentroidVisible(true);
        XGraphicsExtensions.DrawCentered(starsRightImage, gfx, new XPoint(footImageX, secondY), new XSize(ReportStyle.LeftMargin, ReportStyle.TopMargin), true);

        GraphicsExtensions.DrawParagraph(gfx, ReportStyle.NormalLabelStyle, new XRect(75, 30, 105, 40), Localize(() => Resources.StandingBalanceUnilateralPageTopTextFormat), XParagraphAlignment.Left);

        // A missing assessment gives null, which drops that leg from the shared offset and draws
        // the not-estimated header instead of a chart.
        var assessment2dLeft = this.Bundle.HasBalanceLeft() ? this.Bundle.GetBalanceLeft() : null;
        var assessment2dRight = this.Bundle.HasBalanceRight() ? this.Bundle.GetBalanceRight() : null;

        var arrowOffset = 0.0;

        if (assessment2dLeft != null)
        {
            // The left leg's X is negated here as in its chart below, so the offset is measured on
            // the same values the chart plots.
            arrowOffset = PostureChartDrawable.MaxMagnitude(assessment2dLeft.GetProfile().Value.GetValues().Select(age => age.Y), assessment2dLeft.GetProfile().Value.GetValues().Select(age => -age.X));
        }
        // When there is no left assessment, the starting 0.0 takes part in the maximum. If neither
        // leg is present, the offset stays 0.0 but is never used, because no chart is drawn.
        if (assessment2dRight != null)
        {
            arrowOffset = System.Math.Max(arrowOffset, PostureChartDrawable.MaxMagnitude(assessment2dRight.GetProfile().Value.GetValues().Select(age => age.Y), assessment2dRight.GetProfile().Value.GetValues().Select(age => age.X)));
        }

        if (assessment2dLeft != null)
        {
            // For the left chart, the profile's Y is plotted against negated X and the first entry
            // is negated to match, while the second entry is passed unchanged. The 105 by 40 size
            // matches the not-estimated rectangle this chart replaces.
            var pageItem = new PostureChartDrawable(this.Bundle, this.Culture, string.Empty,
                assessment2dLeft.GetProfile().Value.Map(age => age.Y),
                assessment2dLeft.GetProfile().Value.Map(age => -age.X),
                assessment2dLeft.GetSecondEntry().Value,
                assessment2dLeft.GetFirstEntry().Value.Map(value => -value),
                arrowOffset, 105.0, 40.0);
            // Only the left chart shows the legend and gets a time offset of 20.0. The right chart
            // hides its legend.
            pageItem.SetLegendVisible(true);
            pageItem.SetTimeOffset(20.0);
            // The chart draws relative to its own origin, and the translation places that origin
            // at (128, 110) on the page.
            GraphicsExtensions.WithTranslation(gfx, new XPoint(128, 110), g => pageItem.Draw(g, progress));
            // The value table sits at x 188, y 94, which is 16 units above the chart origin; the
            // right row repeats this at y 149.
            DrawLegHeader(gfx, 188, 94, Localize(() => Resources.LeftLegStance), assessment2dLeft.CalculateWeightShare(), assessment2dLeft.CalculateForwardShare(), assessment2dLeft.GetTotalValue());
        }
        else
        {
            DrawNotEstimatedHeader(gfx, new XRect(73, 94, 105, 40), Localize(() => Resources.BiomechLeftLegStanceHeader));
        }
        if (assessment2dRight != null)
        {
            // The right chart uses the profile and first entry without negation.
            var pageItem = new PostureChartDrawable(this.Bundle, this.Culture, string.Empty,
                assessment2dRight.GetProfile().Value.Map(age => age.Y),
                assessment2dRight.GetProfile().Value.Map(age => age.X),
                assessment2dRight.GetSecondEntry().Value,
                assessment2dRight.GetFirstEntry().Value,
                arrowOffset, 105.0, 40.0);
            pageItem.SetLegendVisible(false);
            GraphicsExtensions.WithTranslation(gfx, new XPoint(128, 165), g => pageItem.Draw(g, progress));
            DrawLegHeader(gfx, 188, 149, Localize(() => Resources.RightLegStance), assessment2dRight.CalculateWeightShare(), assessment2dRight.CalculateForwardShare(), assessment2dRight.GetTotalValue());
        }
        else
        {
            DrawNotEstimatedHeader(gfx, new XRect(73, 149, 105, 40), Localize(() => Resources.BiomechRightLegStanceHeader));
        }
    }

    /// <summary>
    /// Draws the bold leg header in rect, then the not-estimated details 8 units lower in the same
    /// width. Because XRect is a struct, bounds is a copy and rect itself is left unchanged.
    /// </summary>
    private void DrawNotEstimatedHeader(XGraphics con, XRect rect, string header)
    {
        GraphicsExtensions.DrawParagraph(con, ReportStyle.BoldLabelStyle, rect, header, XParagraphAlignment.Left);
        var bounds = rect;
        bounds.Y += 8.0;
        GraphicsExtensions.DrawParagraph(con, ReportStyle.NormalLabelStyle, bounds, Localize(() => Resources.BiomechNotEstimatedDetails), XParagraphAlignment.Left);
    }

    /// <summary>
    /// A table right of a leg's chart: the leg's title, the sideways and forward shares of the
    /// trajectory in whole percent and the sway envelope in square centimetres.
    /// </summary>
    private void DrawLegHeader(XGraphics g, double x, double y, string title, double sidewaysShare, double forwardShare, double envelopeArea)
    {
        // The columns are 40 and 20 wide. Shares are rounded with Math.Round's default
        // half-to-even rule, so 42.5 gives 42 and 43.5 gives 44. The envelope is multiplied by
        // 10000 and shown with one decimal, so 0.00123 prints as 12.3.
        DrawValueTable(g, x, y, new double[] { 40, 20 }, title,
            new[] { Localize(() => Resources.Sideways), Localize(() => Resources.Forward), Localize(() => Resources.SwayEnvelope) },
            new[] { ((int)System.Math.Round(sidewaysShare)).ToString(this.Culture), ((int)System.Math.Round(forwardShare)).ToString(this.Culture), (envelopeArea * 10000.0).ToString("0.0", this.Culture) });
    }

    /// <summary>
    /// Draws the center-of-mass caption centred at (x, y). Below it, a dot at x − 8.5 is followed
    /// by the left-aligned net-position text starting at x − 6, so the dot sits 2.5 units before
    /// the text.
    /// </summary>
    private void DrawCenterOfMass(XGraphics g, double x, double y)
    {
        GraphicsExtensions.DrawAlignedText(g, ReportStyle.NormalLabelStyle, x, y, Localize(() => Resources.CenterOfMass), XStringAlignment.Center, XLineAlignment.Center);
        GraphicsExtensions.DrawDot(g, ReportStyles.HighlightStroke, x - 8.5, y + 5);
        GraphicsExtensions.DrawAlignedText(g, ReportStyle.NormalLabelStyle, x - 6, y + 4.5, Localize(() => Resources.NetPosition), XStringAlignment.Near, XLineAlignment.Center);
    }
}
