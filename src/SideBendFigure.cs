using Gallabex.PostureAssessment.SupportClasses;
using Gallabex.PostureStatisticsCalculation;
using PdfSharp.Drawing;
using Gallabex.Reports;

internal sealed class SideBendFigure : ReportOverlayBase
{
    public SideBendFigure(Gallabex.PostureAssessment.AssessmentBundle bundle, Gallabex.BaseDataTypes.Gender gender, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.GenderLabelFor(gender))
    {
    }

    protected override void DrawContent(PdfSharp.Drawing.XGraphics gfx)
    {
        var exercise = GetBundle().GetSideBend();
        var topLeft = GetAnchorPoint(StringTable.Resolve(1922785922));
        var topRight = GetAnchorPoint(StringTable.Resolve(1922786030));
        var bottomLeft = GetAnchorPoint(StringTable.Resolve(1922786009));
        var bottomRight = GetAnchorPoint(StringTable.Resolve(1922786623));
        var origin = GetAnchorPoint(StringTable.Resolve(1922786596));
        var map = GetAnchorPoint(StringTable.Resolve(1922786578));
        var thickness = GetAnchorValue(StringTable.Resolve(1922786294));
        // Page length per unit of angle. The origin-to-map distance stands for the reference
        // maximum. For example, a distance of 200 with a maximum of 100 gives 2 per unit, so an
        // angle of 45 is drawn 90 long.
        var diagonalLength = (map - origin).Length / GetBundle().GetStandStill().GetHipsMiddleValue().Value;
        // Shoulder pointers pivot at the top corner's X on the origin's Y line.
        var leftPivot = new PdfSharp.Drawing.XPoint(topLeft.X, origin.Y);
        PdfSharp.Drawing.XPoint leftShoulderEnd = DiagramPainter.DrawAxisPointer(gfx, thickness, leftPivot, exercise.GetLeftShoulderAngle().Value * diagonalLength);
        var rightPivot = new PdfSharp.Drawing.XPoint(topRight.X, origin.Y);
        PdfSharp.Drawing.XPoint rightShoulderEnd = DiagramPainter.DrawAxisPointer(gfx, thickness, rightPivot, exercise.GetRightShoulderAngle().Value * diagonalLength);
        // Hip lines start at the bottom corners and point toward the top corners on the same side.
        PdfSharp.Drawing.XPoint leftHipEnd = DiagramPainter.DrawProjectedLine(gfx, thickness, bottomLeft, topLeft, exercise.GetLeftHipAngle().Value * diagonalLength);
        PdfSharp.Drawing.XPoint rightHipEnd = DiagramPainter.DrawProjectedLine(gfx, thickness, bottomRight, topRight, exercise.GetRightHipAngle().Value * diagonalLength);
        // The dots are drawn after the lines so that they sit on top of them.
        DiagramPainter.DrawPivotDots(gfx, thickness, topLeft);
        DiagramPainter.DrawPivotDots(gfx, thickness, topRight);
        DiagramPainter.DrawPivotDots(gfx, thickness, bottomLeft);
        DiagramPainter.DrawPivotDots(gfx, thickness, bottomRight);
        // Labels need the end points returned by the drawing calls, so they must come after them.
        // The percentage is 100 * angle / maximum, so an angle of 45 against a maximum of 90
        // prints 50.
        DiagramPainter.DrawDetailedLabel(gfx, thickness, leftPivot, leftShoulderEnd, DiagramPainter.Side.Left, exercise.GetLeftShoulderAngle().Value, 100d * exercise.GetLeftShoulderAngle().Value / GetBundle().GetStandStill().GetHipsMiddleValue().Value, GetCulture());
        DiagramPainter.DrawDetailedLabel(gfx, thickness, rightPivot, rightShoulderEnd, DiagramPainter.Side.Right, exercise.GetRightShoulderAngle().Value, 100d * exercise.GetRightShoulderAngle().Value / GetBundle().GetStandStill().GetHipsMiddleValue().Value, GetCulture());
        DiagramPainter.DrawMidpointLabel(gfx, thickness, bottomLeft, leftHipEnd, DiagramPainter.Side.Left, exercise.GetLeftHipAngle().Value, GetCulture());
        DiagramPainter.DrawMidpointLabel(gfx, thickness, bottomRight, rightHipEnd, DiagramPainter.Side.Right, exercise.GetRightHipAngle().Value, GetCulture());
    }
}
