/*
 * Draws the standing side-view page of a posture report. DrawBody lays out the figure, an optional
 * exercise label, an intro paragraph, a left column of five tables, a right-hand table and a
 * rotation chart, each at fixed page coordinates. Every number shown comes from
 * Bundle.GetStandStill() and is converted to whole numbers before it is printed. The left-column
 * tables are stacked by passing each returned bounds rectangle to the next call, so they must be
 * drawn in order and a taller table pushes the ones below it down.
 */
using System;
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;

public sealed partial class StandingSideViewPage : ReportPage
{
    public const int PageNumber = 3;

    /// <summary>
    /// Kept only to pass to StandingSideFigure, which draws the side-view figure.
    /// </summary>
    private readonly Gender gender;

    public StandingSideViewPage(AssessmentBundle bundle, CultureInfo culture, string title, Gender gender)
        : base(bundle, culture, title)
    {
        this.gender = gender;
    }

    protected override string HeaderText
    {
        // The header text is localized into the page's culture.
        get { return Localize(() => Resources.StandingPostureSideViewPage); }
    }

    protected override void DrawBody(XGraphics graphics, DrawContext context)
    {
        XRect bounds;

        double top, left, width;
        // Scaling by 0.7 places the exercise label closer above the figure. For example, if
        // LabelOffset were 10, the label would be centred at y = 40 - 7 = 33.
        double labelOffset = 0.7 * ReportStyle.LabelOffset;
        top = 40d;
        // The figure box runs from x = 25 to 70, so its horizontal centre is 47.5, which is where
        // the label is centred.
        left = 40d - 15d;
        width = 45d;

        // The label is drawn only when the stand-still mode is active, but the figure below is
        // drawn in every case.
        if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.StandStill))
        {
            XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(Culture), graphics,
                new XPoint(left + 0.5 * width, top - labelOffset),
                new XSize(ReportStyle.BottomMargin, ReportStyle.LabelOffset),
                true);
        }

        // The figure is scaled to fit a 45-wide box whose height is ReportStyle.ChartWidth.
        XGraphicsExtensions.DrawFitted(new StandingSideFigure(Bundle, gender, Culture), graphics, new XRect(left, top, width, ReportStyle.ChartWidth), true);

        #region Text at the top of the column with diagrams
        GraphicsExtensions.DrawParagraph(graphics, ReportStyle.NormalLabelStyle, new XRect(90, 30, 170, 10),
            Localize(() => Resources.StandingPostureSideViewPageTopText),
            XParagraphAlignment.Left);
        #endregion

        #region First column with tables
        // The first table starts at y = 38, just under the paragraph box that spans y 30 to 40.
        // Each later table starts 8 units below the bottom of the one before it.
        bounds = DrawNeckAngleTable(graphics, 90, 38);
        bounds = DrawDisplacementTable(graphics, 90, bounds.Bottom + 8);
        bounds = DrawMiddleTable(graphics, 90, bounds.Bottom + 8);
        bounds = DrawKneeAngleTable(graphics, 90, bounds.Bottom + 8);
        bounds = DrawThighAngleTable(graphics, 90, bounds.Bottom + 8);
        #endregion

        // The right column starts at fixed coordinates (206, 40) and does not depend on how tall
        // the left column is.
        bounds = DrawRightColumnTable(graphics, 206, 40);
        PostureChartSection chart = new PostureChartSection(Bundle, Culture);
        // The chart draws with its origin moved to (239, 80), so its own coordinates are relative
        // to that point.
        GraphicsExtensions.WithTranslation(graphics, new XPoint(239, 80),
            g => chart.Draw(g, context));
    }

    /// <summary>
    /// Builds a 2-column, 3-row table: a caption across both columns, one value row, and a footnote
    /// row across both columns. It returns the table bounds so the caller can stack the next table
    /// under it.
    /// </summary>
    XRect DrawNeckAngleTable(XGraphics graphics, double x, double y)
    {
        // Math.Round uses banker's rounding by default, so 12.5 degrees prints as 12 and 13.5
        // prints as 14.
        int neckAngle = (int)Math.Round(
            AngleConverter.ToDegrees(Bundle.GetStandStill().GetNeckSpanAngle().Value));

        // The chain depends on its order. Each style setter comes before the cells it should
        // affect, and the background is cleared right after the caption so that the body rows are
        // drawn without it.
        return new Gallabex.Reports.Drawing.Table(graphics, x, y, 2, 3)
            .SetColumnWidths(new double[] {60, 8})
            .SetRowHeights(ReportStyle.SmallTextSize)
            .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
            .SetAlignment(CellAlignment.Left)
            .SetTextStyle(ReportStyle.InverseBoldStyle)
            .SetBackground(ReportStyle.PrimaryColor)
            .DrawCellText(0, 0, Localize(() => Resources.SagittalAngleTableCaption), 2, 1)
            .SetBackground(null)
            .SetTextStyle(ReportStyle.NormalLabelStyle)
            .DrawCellText(0, 1, Localize(() => Resources.ForwardNeckAngle), 1, 1)
            .SetAlignment(CellAlignment.Center)
            .DrawCellText(1, 1, neckAngle.ToString(Culture), 1, 1)
            .SetAlignment(CellAlignment.Left)
            .DrawCellText(0, 2, Localize(() => Resources.ForwardIsPositiveNoteUnderTable), 2, 1)
            .SetLineStyle(ReportStyle.GridLine)
            .DrawHorizontalRulesInRange(0, 2, 0, 2)
            .DrawVerticalRulesInRange(0, 2, 1, 1)
            .DrawVerticalRules(0, 0, 0)
            .DrawVerticalRules(2, 0, 0)
            .GetTableBounds()
            ;
    }

    /// <summary>
    /// Has the same layout as the neck table but with two value rows (left and right) and a wider
    /// label column of 72 units.
    /// </summary>
    XRect DrawThighAngleTable(XGraphics graphics, double x, double y)
    {
        // The left and right thigh angles are each converted to degrees and rounded on their own.
        int leftThighAngle = (int)Math.Round(AngleConverter.ToDegrees(Bundle.GetStandStill().GetLeftThighAngle().Value));
        int rightThighAngle = (int)Math.Round(AngleConverter.ToDegrees(Bundle.GetStandStill().GetRightThighAngle().Value));

        // Row 3 holds the footnote, so the horizontal rules cover rows 0 to 3 and the inner
        // vertical rule covers only the value rows 1 to 2.
        return new Gallabex.Reports.Drawing.Table(graphics, x, y, 2, 4)
            .SetColumnWidths(new double[] {72, 8})
            .SetRowHeights(ReportStyle.SmallTextSize)
            .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
            .SetAlignment(CellAlignment.Left)
            .SetTextStyle(ReportStyle.InverseBoldStyle)
            .SetBackground(ReportStyle.PrimaryColor)
            .DrawCellText(0, 0, Localize(() => Resources.SagittalUpperLegAngleTableCaption), 2, 1)
            .SetBackground(null)
            .SetTextStyle(ReportStyle.NormalLabelStyle)
            .DrawCellText(0, 1, Localize(() => Resources.ForwardUpperLegLeftAngle), 1, 1)
            .DrawCellText(0, 2, Localize(() => Resources.ForwardUpperLegRightAngle), 1, 1)
            .SetAlignment(CellAlignment.Center)
            .DrawCellText(1, 1, leftThighAngle.ToString(Culture), 1, 1)
            .DrawCellText(1, 2, rightThighAngle.ToString(Culture), 1, 1)
            .SetAlignment(CellAlignment.Left)
            .DrawCellText(0, 3, Localize(() => Resources.ForwardIsPositiveNoteUnderTable), 2, 1)
            .SetLineStyle(ReportStyle.GridLine)
            .DrawHorizontalRulesInRange(0, 3, 0, 2)
            .DrawVerticalRulesInRange(0, 2, 1, 2)
            .DrawVerticalRules(0, 0, 0)
            .DrawVerticalRules(2, 0, 0)
            .GetTableBounds()
            ;
    }

    /// <summary>
    /// Lists four body-point heights in a 6-row table: a caption, four value rows and a footnote
    /// spanning both columns.
    /// </summary>
    XRect DrawDisplacementTable(XGraphics graphics, double x, double y)
    {
        // Each height is multiplied by 100 and then rounded. For example, 0.034 becomes 3.4, which
        // is printed as 3.
        int head = (int)Math.Round(Bundle.GetStandStill().GetHeadTopHeight().Value * 100d);
        int shoulders = (int)Math.Round(Bundle.GetStandStill().GetShouldersMiddleHeight().Value * 100d);
        int bodyMass = (int)Math.Round(Bundle.GetStandStill().GetCenterOfMassHeight().Value * 100d);
        int pelvis = (int)Math.Round(Bundle.GetStandStill().GetHipsMiddleHeight().Value * 100d);

        // All label cells are drawn before the value cells, so one switch to centred alignment
        // covers all four values.
        return new Gallabex.Reports.Drawing.Table(graphics, x, y, 2, 6)
            .SetColumnWidths(new double[] {60, 8})
            .SetRowHeights(ReportStyle.SmallTextSize)
            .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
            .SetAlignment(CellAlignment.Left)
            .SetTextStyle(ReportStyle.InverseBoldStyle)
            .SetBackground(ReportStyle.PrimaryColor)
            .DrawCellText(0, 0, Localize(() => Resources.ForwardDisplacementFromMidline), 2, 1)
            .SetBackground(null)
            .SetTextStyle(ReportStyle.NormalLabelStyle)
            .DrawCellText(0, 1, Localize(() => Resources.CenterOfHead), 1, 1)
            .DrawCellText(0, 2, Localize(() => Resources.CenterOfShoulders), 1, 1)
            .DrawCellText(0, 3, Localize(() => Resources.CenterOfBodyMass), 1, 1)
            .DrawCellText(0, 4, Localize(() => Resources.CenterOfPelvis), 1, 1)
            .DrawCellText(0, 5, Localize(() => Resources.ForwardIsPositiveNoteUnderTable), 2, 1)
            .SetAlignment(CellAlignment.Center)
            .DrawCellText(1, 1, head.ToString(Culture), 1, 1)
            .DrawCellText(1, 2, shoulders.ToString(Culture), 1, 1)
            .DrawCellText(1, 3, bodyMass.ToString(Culture), 1, 1)
            .DrawCellText(1, 4, pelvis.ToString(Culture), 1, 1)
            .SetLineStyle(ReportStyle.GridLine)
            .DrawHorizontalRulesInRange(0, 5, 0, 2)
            .DrawVerticalRules(0, 0, 4)
            .DrawVerticalRules(1, 1, 4)
            .DrawVerticalRules(2, 0, 4)
            .GetTableBounds()
            ;
    }

    /// <summary>
    /// Unlike the other tables, the header row is split into a caption cell and a "Flex" cell, and
    /// there is no footnote row. Only rows 0 to 2 receive text.
    /// </summary>
    XRect DrawKneeAngleTable(XGraphics graphics, double x, double y)
    {
        PostureAnalyzer2 analyzer = Bundle.GetStandStill();
        // These offsets are used directly, without .Value. The left knee comes from
        // ComputeThighShinOffset and the right knee from ComputeKneeAnkleOffset.
        int leftKnee = (int)Math.Round(AngleConverter.ToDegrees(analyzer.ComputeThighShinOffset()));
        int rightKnee = (int)Math.Round(AngleConverter.ToDegrees(analyzer.ComputeKneeAnkleOffset()));

        // The label column is the narrowest on the page at 50 units, because each row label
        // already ends in a bracketed degree unit.
        return new Gallabex.Reports.Drawing.Table(graphics, x, y, 2, 4)
            .SetColumnWidths(new double[] {50, 8})
            .SetRowHeights(ReportStyle.SmallTextSize)
            .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
            .SetAlignment(CellAlignment.Left)
            .SetTextStyle(ReportStyle.InverseBoldStyle)
            .SetBackground(ReportStyle.PrimaryColor)
            .DrawCellText(0, 0, Localize(() => Resources.KneeAngles), 1, 1)
            .DrawCellText(1, 0, Localize(() => Resources.Flex), 1, 1)
            .SetBackground(null)
            .SetTextStyle(ReportStyle.NormalLabelStyle)
            .DrawCellText(0, 1, Localize(() => Resources.LeftKnee) + " " + Localize(() => Resources.DegInBrackets), 1, 1)
            .DrawCellText(0, 2, Localize(() => Resources.RightKnee) + " " + Localize(() => Resources.DegInBrackets), 1, 1)
            .SetAlignment(CellAlignment.Center)
            .DrawCellText(1, 1, leftKnee.ToString(Culture), 1, 1)
            .DrawCellText(1, 2, rightKnee.ToString(Culture), 1, 1)
            .SetLineStyle(ReportStyle.GridLine)
            .DrawHorizontalRulesInRange(0, 3, 0, 2)
            .DrawVerticalRules(0, 0, 2)
            .DrawVerticalRules(1, 1, 2)
            .DrawVerticalRulesInRange(2, 3, 0, 2)
            .GetTableBounds()
            ;
    }

    /// <summary>
    /// Draws the angles between the trunk line and the neck and upper-leg lines in whole degrees.
    /// </summary>
    XRect DrawMiddleTable(XGraphics graphics, double x, double y)
    {
        // The analyzer is fetched once and reused for both angles.
        PostureAnalyzer2 analyzer = Bundle.GetStandStill();
        int cervicothoracic = (int)Math.Round(AngleConverter.ToDegrees(analyzer.ComputeShoulderNeckOffset()));
        int lumbopelvic = (int)Math.Round(AngleConverter.ToDegrees(analyzer.ComputeHeadNeckOffset()));

        // Uses the shared DrawValueTable helper with the same 60/8 column widths as the neck
        // table. The labels and values arrays are matched by position.
        return DrawValueTable(graphics, x, y, new double[] {60, 8}, Localize(() => Resources.CriticalAnglesForwardTableCaption),
            new[] { Localize(() => Resources.CervicothoracicAngle), Localize(() => Resources.LumbopelvicAngle) },
            new[] { cervicothoracic.ToString(Culture), lumbopelvic.ToString(Culture) });
    }

    /// <summary>
    /// Draws the axial rotations of shoulders and pelvis in whole degrees above the rotation chart.
    /// </summary>
    XRect DrawRightColumnTable(XGraphics graphics, double x, double y)
    {
        // Both rotations are converted from the analyzer's values to degrees and rounded to whole
        // numbers, the same way as the other angle tables.
        PostureAnalyzer2 analyzer = Bundle.GetStandStill();
        int shoulders = (int)Math.Round(AngleConverter.ToDegrees(analyzer.GetShoulderStanceCheck().Value));
        int pelvis = (int)Math.Round(AngleConverter.ToDegrees(analyzer.GetLowerBodyStanceCheck().Value));

        // The table sits at the top of the right column, above the chart that DrawBody draws at
        // (239, 80).
        return DrawValueTable(graphics, x, y, new double[] {60, 8}, Localize(() => Resources.RotationTableCaption),
            new[] { Localize(() => Resources.ShouldersAxialRotation), Localize(() => Resources.PelvicAxialRotation) },
            new[] { shoulders.ToString(Culture), pelvis.ToString(Culture) });
    }
}
