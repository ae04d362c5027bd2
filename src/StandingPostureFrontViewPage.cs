/*
 * Draws page 2 of the report, the standing front view. An exercise label appears above the figure,
 * but only in StandStill mode. The body figure is fitted into the left column, and the right
 * column holds an intro paragraph and five tables stacked one under another. Every number comes
 * from the bundle's stand-still analyzer, and each table returns its bounds so the next one can
 * start below it.
 */
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;

public sealed partial class StandingPostureFrontViewPage : ReportPage // `PdfPage` describing
{                                                                      // standing posture front view
    public const int PageNumber = 2;

    /// <summary>
    /// Passed on to StandingFrontFigure when the figure is drawn.
    /// </summary>
    private readonly Gender gender;

    #region Construction

    public StandingPostureFrontViewPage(AssessmentBundle reference, CultureInfo culture, string text, Gender gender)
      : base(reference, culture, text)
    {
        this.gender = gender;
    }

    #endregion
    #region Methods

    protected override string HeaderText
    {
        get
        {
            var result = Localize(() => Resources.StandingPostureFrontViewPage);

            return result;
        }
    }

    protected override void DrawBody(XGraphics graphics, DrawContext page)
    {
        // The label sits 0.7 label heights above the figure's top edge, centred on the figure
        // column at x 35 + 22.5 = 57.5.
        var background = 0.7 * ReportStyle.LabelOffset;
        
        var y0 = 40.0;
        
        var x0 = 35.0;
        
        var width = 45.0;

        // Only the label depends on the mode; the figure and the tables are always drawn.
        if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.StandStill))
        {
            var source = new ExerciseLabelRenderer(Culture);

            var point1 = new XPoint(x0 + 0.5 * width, y0 - background);

            var size1 = new XSize(ReportStyle.BottomMargin, ReportStyle.LabelOffset);

            XGraphicsExtensions.DrawCentered(source, graphics, point1, size1, true);
        }

        var source0 = new StandingFrontFigure(Bundle, gender, Culture);

        // The figure fills the column from x 35 to 80, starting at y 40, with a height of
        // ReportStyle.ChartWidth.
        var rectangle1 = new XRect(x0, y0, width, ReportStyle.ChartWidth);

        XGraphicsExtensions.DrawFitted(source0, graphics, rectangle1, true);

        var x2 = 95.0;

        var y2 = 30.0;

        var rectangle2 = new XRect(x2, y2, 180.0, 10.0);

        var text0 = Localize(() => Resources.StandingPostureFrontViewPageTopText);

        GraphicsExtensions.DrawParagraph(graphics, ReportStyle.NormalLabelStyle, rectangle2, text0,
          XParagraphAlignment.Left);

        // Each table starts below the bottom of the one before it. The gap is 8, except above the
        // horizontal-tilt table, where it is 6.
        var height = DrawLateralDisplacementTable(graphics, x2, 45.0);

        height = DrawHorizontalTiltTable(graphics, x2, height.Bottom + 8.0 - 2.0);
        
        height = DrawVerticalTiltTable(graphics, x2, height.Bottom + 8.0);
        
        height = DrawCriticalAnglesTable(graphics, x2, height.Bottom + 8.0);

        height = DrawHeightLossTable(graphics, x2, height.Bottom + 8.0);
    }

    /// <summary>
    /// The sideways offsets of head, shoulders, body mass and pelvis from the ankle midpoint in
    /// whole centimetres, with the page's note underneath.
    /// </summary>
    private XRect DrawLateralDisplacementTable(XGraphics graphics, double x, double y)
    {
        // All four offsets come from the same stand-still analyzer.
        var analyzer = Bundle.GetStandStill();
        // Multiplying by 100 and rounding turns 0.034 into 3 and -0.016 into -2. Math.Round sends
        // exact halves to the even neighbour.
        int head = (int)System.Math.Round(analyzer.GetHeadTopPoint().Value * 100.0);
        int shoulders = (int)System.Math.Round(analyzer.GetShouldersMiddleValue().Value * 100.0);
        int bodyMass = (int)System.Math.Round(analyzer.GetCenterOfMassValue().Value * 100.0);
        int pelvis = (int)System.Math.Round(analyzer.GetHipsMiddlePoint().Value * 100.0);

        // The row labels and the values must stay in the same order so that they pair up row by
        // row.
        return DrawValueTable(graphics, x, y, new double[] { 60, 8 }, Localize(() => Resources.LateralDisplacementFromMidline),
            new[] { Localize(() => Resources.CenterOfHead), Localize(() => Resources.CenterOfShoulders), Localize(() => Resources.CenterOfBodyMass), Localize(() => Resources.CenterOfPelvis) },
            new[] { head.ToString(Culture), shoulders.ToString(Culture), bodyMass.ToString(Culture), pelvis.ToString(Culture) },
            Localize(() => Resources.StandingPostureFrontViewPageNoteUnderTopTable));
    }

    /// <summary>
    /// The shoulder and pelvis tilts against the horizontal in whole degrees.
    /// </summary>
    private XRect DrawHorizontalTiltTable(XGraphics graphics, double x, double y)
    {
        var analyzer = Bundle.GetStandStill();

        // The raw angles are passed on here; DrawAngleTable converts and rounds them.
        return DrawAngleTable(graphics, x, y, Localize(() => Resources.RelativeToHorizontal),
            new[] { Localize(() => Resources.ShoulderAngleOfTilt), Localize(() => Resources.PelvicAngleOfTilt) },
            new[] { analyzer.GetShoulderLevelCheck().Value, analyzer.GetHipLevelCheck().Value });
    }

    /// <summary>
    /// The neck tilt against the vertical in whole degrees.
    /// </summary>
    private XRect DrawVerticalTiltTable(XGraphics graphics, double x, double y)
    {
        return DrawAngleTable(graphics, x, y, Localize(() => Resources.RelativeToVertical),
            new[] { Localize(() => Resources.NeckAngleOfTilt) },
            new[] { Bundle.GetStandStill().GetNeckAlignmentCheck().Value });
    }

    /// <summary>
    /// The angles between the trunk line and the neck and hip lines in whole degrees.
    /// </summary>
    private XRect DrawCriticalAnglesTable(XGraphics graphics, double x, double y)
    {
        var analyzer = Bundle.GetStandStill();

        // These two offsets go through the same degree conversion as the tilt angles.
        return DrawAngleTable(graphics, x, y, Localize(() => Resources.CriticalAnglesSideTableCaption),
            new[] { Localize(() => Resources.BetweenTrunkAndNeckLine), Localize(() => Resources.BetweenTrunkAndHipLine) },
            new[] { analyzer.ComputeNeckTorsoOffset(), analyzer.ComputeTorsoHipOffset() });
    }

    /// <summary>
    /// The height lost to the posture, written as the summary report writes it.
    /// </summary>
    private XRect DrawHeightLossTable(XGraphics graphics, double x, double y)
    {
        // Each setting applies to the cells drawn after it. The background is therefore reset to
        // null after the header, so the value cell is drawn plain, centred and in the normal
        // style.
        return new Gallabex.Reports.Drawing.Table(graphics, x, y, 2, 1)
            .SetColumnWidths(new double[] { 60, 8 })
            .SetRowHeights(ReportStyle.SmallTextSize)
            .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
            .SetAlignment(CellAlignment.Left)
            .SetTextStyle(ReportStyle.InverseBoldStyle)
            .SetBackground(ReportStyle.PrimaryColor)
            .DrawCellText(0, 0, Localize(() => Resources.EstimatedHeightLoss), 1, 1)
            .SetBackground(null)
            .SetTextStyle(ReportStyle.NormalLabelStyle)
            .SetAlignment(CellAlignment.Center)
            .DrawCellText(1, 0, NumberFormatting.FormatPercent(Bundle.GetStandStill().GetStandingHeight().Value, 1, Culture), 1, 1)
            .SetLineStyle(ReportStyle.GridLine)
            .DrawHorizontalRulesInRange(0, 1, 0, 2)
            .DrawVerticalRulesInRange(0, 2, 0, 0)
            .GetTableBounds();
    }

    /// <summary>
    /// A caption across both columns, then one row per label with its angle in whole degrees.
    /// </summary>
    private XRect DrawAngleTable(XGraphics graphics, double x, double y, string caption, string[] labels, double[] angles)
    {
        // Each angle goes through AngleConverter.ToDegrees, is rounded to the nearest whole
        // number, and is formatted with Culture. A result of 2.6 shows as 3, and -2.4 shows as -2.
        return DrawValueTable(graphics, x, y, new double[] { 60, 8 }, caption, labels,
            System.Array.ConvertAll(angles, angle => ((int)System.Math.Round(AngleConverter.ToDegrees(angle))).ToString(Culture)));
    }

    private string Degree(double value)
    {
        // Negative values, and NaN, give an empty string; zero and above are formatted with Culture.
        var s = value.ToString(Culture);
        
        var result = value >= 0.0 ? s : string.Empty;
        
        return result;
    }

    #endregion
}
