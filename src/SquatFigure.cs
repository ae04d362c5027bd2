/*
 * Draws the squat assessment onto a report page with PdfSharp graphics. Named anchor points locate
 * the hips, both shoulders and both knees, and a scale derived from the stand-still exercise
 * converts measured values into drawing units. Each marker's label bounds are measured first, then
 * pivot dots are drawn at every point, then callouts are placed beside each point using the
 * measured bounds.
 */
using Draw = PdfSharp.Drawing;

internal sealed class SquatFigure : ReportOverlayBase
{
    /// <summary>
    /// The gender is turned into a style label by ReportStyles before it reaches the base overlay,
    /// together with the bundle and the culture used for number formatting.
    /// </summary>
    public SquatFigure(Gallabex.PostureAssessment.AssessmentBundle bundle, Gallabex.BaseDataTypes.Gender gender, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.GenderLabelFor(gender))
    {
    }

    protected override void DrawContent(Draw.XGraphics graphics)
    {
        // Data for the measurements comes from the squat exercise, while the scale below comes
        // from the stand-still exercise of the same bundle.
        SquatAssessment assessment = GetBundle().GetSquat();
        Draw.XPoint shoulderLeftPoint = GetAnchorPoint(StringTable.Resolve(1922786009));
        Draw.XPoint shoulderRightPoint = GetAnchorPoint(StringTable.Resolve(1922786623));
        Draw.XPoint leftKneePoint = GetAnchorPoint(StringTable.Resolve(1922787285));
        Draw.XPoint rightKneePoint = GetAnchorPoint(StringTable.Resolve(1922787269));
        Draw.XPoint hipsPoint = GetAnchorPoint(StringTable.Resolve(1922786578));
        Draw.XPoint referencePoint = GetAnchorPoint(StringTable.Resolve(1922786596));
        // Horizontal centre line shared by every measuring and drawing call below.
        double centerX = GetAnchorValue(StringTable.Resolve(1922786294));
        // Divides the drawn hips-to-reference distance by the stand-still hips value to give
        // drawing units per measured unit; for example, a 200-unit span and a value of 100 give a
        // scale of 2.
        double scale = (hipsPoint - referencePoint).Length / GetBundle().GetStandStill().GetHipsMiddleValue().Value;
        // All five bounds are measured before any drawing, so each callout can be sized and placed
        // from its own measured rectangle.
        Draw.XRect hipsRect = DiagramPainter.MeasurePointBounds(graphics, centerX, hipsPoint, assessment.HipsMiddle(), scale, true);
        Draw.XRect shoulderLeftRect = DiagramPainter.MeasurePointBounds(graphics, centerX, shoulderLeftPoint, assessment.ShoulderLeft(), scale, true);
        Draw.XRect shoulderRightRect = DiagramPainter.MeasurePointBounds(graphics, centerX, shoulderRightPoint, assessment.ShoulderRight(), scale, true);
        Draw.XRect leftKneeRect = DiagramPainter.MeasurePointBounds(graphics, centerX, leftKneePoint, assessment.LeftKnee(), scale, true);
        Draw.XRect rightKneeRect = DiagramPainter.MeasurePointBounds(graphics, centerX, rightKneePoint, assessment.RightKnee(), scale, true);
        // Dots are drawn before callouts, so the callouts paint over the dots wherever they
        // overlap.
        DiagramPainter.DrawPivotDots(graphics, centerX, hipsPoint);
        DiagramPainter.DrawPivotDots(graphics, centerX, shoulderLeftPoint);
        DiagramPainter.DrawPivotDots(graphics, centerX, shoulderRightPoint);
        DiagramPainter.DrawPivotDots(graphics, centerX, leftKneePoint);
        DiagramPainter.DrawPivotDots(graphics, centerX, rightKneePoint);
        // Each callout gets its own anchor side: hips to the right, left shoulder right-top, right
        // shoulder left-top, left knee right-bottom and right knee left-bottom.
        DiagramPainter.DrawEndCallout(graphics, centerX, hipsPoint, hipsRect, DiagramPainter.AnchorPosition.Right, assessment.HipsMiddle(), assessment.HipsToCenterAngle(), true, GetCulture(), true);
        DiagramPainter.DrawEndCallout(graphics, centerX, shoulderLeftPoint, shoulderLeftRect, DiagramPainter.AnchorPosition.RightTop, assessment.ShoulderLeft(), assessment.ShoulderLeftToCenterAngle(), true, GetCulture(), true);
        DiagramPainter.DrawEndCallout(graphics, centerX, shoulderRightPoint, shoulderRightRect, DiagramPainter.AnchorPosition.LeftTop, assessment.ShoulderRight(), assessment.ShoulderRightToCenterAngle(), true, GetCulture(), true);
        DiagramPainter.DrawEndCallout(graphics, centerX, leftKneePoint, leftKneeRect, DiagramPainter.AnchorPosition.RightBottom, assessment.LeftKnee(), assessment.LeftKneeAngle(), true, GetCulture(), true);
        DiagramPainter.DrawEndCallout(graphics, centerX, rightKneePoint, rightKneeRect, DiagramPainter.AnchorPosition.LeftBottom, assessment.RightKnee(), assessment.RightKneeAngle(), true, GetCulture(), true);
    }
}
