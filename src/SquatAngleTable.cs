using PdfSharp.Drawing;
using Gallabex.Reports.Drawing;
using System;
using System.Windows.Threading;

/// <summary>
/// The angle table of a squat on both legs, on the left leg or on the right leg.
/// </summary>
internal sealed class SquatAngleTable : DrawableElement 
{
    private readonly PostureExerciseBase analyzer;
    private SquatKind kind;

    private SquatAngleTable(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture, SquatKind reportKind) : base(culture) 
    {
        kind = reportKind;

        // Any kind outside these three leaves analyzer null.
        switch (reportKind)
        {
            case SquatKind.Body:
                analyzer = bundle.GetSquat();
                break;
            case SquatKind.Trunk:
                analyzer = bundle.GetSquatLeft();
                break;
            case SquatKind.Stillness:
                analyzer = bundle.GetSquatRight();
                break;
        }
    }

    /// <summary>
    /// The table of the squat on both legs.
    /// </summary>
    public static SquatAngleTable ForSquat(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture)
    {
        return new SquatAngleTable(bundle, culture, SquatKind.Body);
    }

    /// <summary>
    /// The table of the squat on the left leg.
    /// </summary>
    public static SquatAngleTable ForSquatLeft(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture)
    {
        return new SquatAngleTable(bundle, culture, SquatKind.Trunk);
    }

    /// <summary>
    /// The table of the squat on the right leg.
    /// </summary>
    public static SquatAngleTable ForSquatRight(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture)
    {
        return new SquatAngleTable(bundle, culture, SquatKind.Stillness);
    }

    /// <summary>
    /// A table with two rows each for the hips and the two shoulders, their angles and offsets
    /// relative to the centre of mass; the right squat's rows are mirrored.
    /// </summary>
    public override void Draw(XGraphics graphics, DrawContext context)
    {
        var table = new Table(graphics, 0, 0, 7, 6)
            .SetColumnWidths(new double[] { 20, 2, 10, 10, 10, 10, 10 })
            .SetRowHeights(ReportStyle.SmallTextSize)
            .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
            .SetTextStyle(ReportStyle.NormalLabelStyle)
            .SetAlignment(CellAlignment.Left)
            .DrawCellText(0, 0, Localize(() => Gallabex.Reports.Properties.Resources.Hips), 1, 2)
            .DrawCellText(0, 2, Localize(() => Gallabex.Reports.Properties.Resources.LeftShoulder), 1, 2)
            .DrawCellText(0, 4, Localize(() => Gallabex.Reports.Properties.Resources.RightShoulder), 1, 2)
            .SetAlignment(CellAlignment.Center);
        var mirrored = kind == SquatKind.Stillness;
        FillAngleRows(table, analyzer.HipsToCenterAngle().Value, 0, mirrored);
        FillAngleRows(table, analyzer.ShoulderLeftToCenterAngle().Value, 2, mirrored);
        FillAngleRows(table, analyzer.ShoulderRightToCenterAngle().Value, 4, mirrored);
        table.SetLineStyle(ReportStyle.GridLine)
            .DrawHorizontalRulesInRange(0, 6, 0, 7);
    }

    private void FillAngleRows(Table table, FigureSet figures, int row, bool mirrored)
    {
        var sign = mirrored ? -1 : 1;

        var firstAngle = sign * ToDisplayAngle(figures.LeftAngle, false);
        var secondAngle = sign * ToDisplayAngle(figures.RightAngle, true);

        var maxSpan = Math.Max(Math.Abs(figures.LeftDistY), Math.Abs(figures.RightDistY));
        // |LeftDistY| and |RightDistY| never exceed maxSpan, so balance stays within -200..200. When both are
        // zero it is 0, not a division by zero. With LeftDistY = 0.2 and RightDistY = -0.1: maxSpan 0.2, (-0.2
        // + 0.1) * 100 / 0.2 = -50.
        var balance = (int)Math.Round(maxSpan != 0.0 ? (-figures.LeftDistY - figures.RightDistY) * 100.0 / maxSpan : 0.0);

        // firstAngle and secondAngle already carry sign, so multiplying their difference by sign
        // again cancels it and column 6 reads the same for mirrored and unmirrored rows. Columns
        // 2, 3 and 4 do flip with mirroring. Only the two cells drawn with 1, 2 get the larger
        // padding, which is then put back to BorderWidth, Tolerance for whatever is drawn next.
        table.DrawCellText(5, row, firstAngle.ToString(Culture), 1, 1)
         .DrawCellText(5, row + 1, (-secondAngle).ToString(Culture), 1, 1)
         .DrawCellText(4, row, (sign * figures.LeftDistX * 100.0).ToString(StringTable.Resolve(1922765301), Culture), 1, 1)
         .DrawCellText(4, row + 1, (sign * figures.RightDistX * 100.0).ToString(StringTable.Resolve(1922765301), Culture), 1, 1)
         .DrawCellText(2, row, (-figures.LeftDistY * 100.0).ToString(StringTable.Resolve(1922765301), Culture), 1, 1)
         .DrawCellText(2, row + 1, (figures.RightDistY * 100.0).ToString(StringTable.Resolve(1922765301), Culture), 1, 1)
         .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance + ReportStyle.SmallTextSize / 2.0)
         .DrawCellText(6, row, (sign * (firstAngle - secondAngle)).ToString(Culture), 1, 2)
         .DrawCellText(3, row, NumberFormatting.FormatWhole(sign * balance, Culture), 1, 2)
         .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance);
    }

    private int ToDisplayAngle(double angle, bool upper)
    {
        var negated = -angle;
        // The upper angle is only negated; the other is negated and shifted by pi before rounding.
        // With angle 0, the upper one passes 0 and the other passes -pi.
        return NumberFormatting.ToRoundedInt(upper ? negated : negated - Math.PI);
    }

    private enum SquatKind 
    { 
        Body,
        Trunk,
        Stillness
    }
}
