/*
 * Draws a front-view stick figure of a standing posture on top of a report template, using
 * measurements from the bundle's GetStandStill analyzer. ApplyLayout loads the template.
 * DrawContent then reads anchor points and a scale from it and places feet, knees and hips from
 * the measured shin and thigh tilts. It draws the leg, hip, torso, shoulder and neck segments,
 * then pivot dots, then markers and labels, so in PdfSharp's painting order each layer lies over
 * the one before.
 */
using PdfSharp.Drawing;

internal sealed class StandingFrontFigure : ReportOverlayBase
{
    public StandingFrontFigure(Gallabex.PostureAssessment.AssessmentBundle bundle, Gallabex.BaseDataTypes.Gender gender, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.GenderLabelFor(gender))
    {
    }

    protected override void ApplyLayout()
    {
        // DrawContent reads its anchor points from this template, so the template has to be loaded
        // first.
        LoadTemplate(StringTable.Resolve(1922786868));
    }

    protected override void DrawContent(XGraphics graphics)
    {
        PostureAnalyzer2 analyzer = GetBundle().GetStandStill();

        XPoint leftFoot = GetAnchorPoint(StringTable.Resolve(1922786853));
        XPoint footCenter = GetAnchorPoint(StringTable.Resolve(1922786837));
        XPoint kneeLevel = GetAnchorPoint(StringTable.Resolve(1922786819));
        XPoint hipLevel = GetAnchorPoint(StringTable.Resolve(1922786578));
        XPoint shoulderLevel = GetAnchorPoint(StringTable.Resolve(1922786928));
        XPoint shoulderSide = GetAnchorPoint(StringTable.Resolve(1922786905));
        XPoint headLevel = GetAnchorPoint(StringTable.Resolve(1922786884));
        double scale = GetAnchorValue(StringTable.Resolve(1922786294));

        // The right foot mirrors the left foot around the center between the feet
        XPoint rightFoot = footCenter - (leftFoot - footCenter);
        // unitsPerValue converts analyzer values into drawing units. A hip anchor 200 units from
        // the foot center with a hips middle value of 100 gives 2 units per value.
        XVector hipHeight = hipLevel - footCenter;
        double unitsPerValue = hipHeight.Length / analyzer.GetHipsMiddleValue().Value;

        // These points only fix positions for the widening check and the dots, and the drawn
        // segments come later. Each knee sits at the knee anchor's height along the shin tilt from
        // its foot, and each hip sits at hip height along the thigh tilt from that knee.
        XPoint leftKnee = DiagramPainter.ComputeEndPoint(leftFoot, kneeLevel.Y, analyzer.GetLeftShinTilt().Value, -1d);
        XPoint leftHip = DiagramPainter.ComputeEndPoint(leftKnee, hipLevel.Y, analyzer.GetLeftThighTilt().Value, -1d);
        XPoint rightKnee = DiagramPainter.ComputeEndPoint(rightFoot, kneeLevel.Y, analyzer.GetRightShinTilt().Value, -1d);
        XPoint rightHip = DiagramPainter.ComputeEndPoint(rightKnee, hipLevel.Y, analyzer.GetRightThighTilt().Value, -1d);

        // Keep the hips at least half as wide apart as the feet
        if (leftHip.X - rightHip.X < 0.5 * (leftFoot.X - rightFoot.X))
        {
            // Half the shortfall moves each side outward, so hip spacing grows by the whole
            // shortfall. With feet 40 apart and hips 10 apart, 20 is needed and shift is 5, so the
            // hips end 20 apart and the feet 50 apart.
            double shift = 0.5 * (0.5 * (leftFoot.X - rightFoot.X) - (leftHip.X - rightHip.X));
            leftFoot.X += shift;
            rightFoot.X -= shift;
            leftKnee.X += shift;
            rightKnee.X -= shift;
            leftHip.X += shift;
            rightHip.X -= shift;
        }

        DiagramPainter.DrawLineSegment(graphics, scale, leftFoot, kneeLevel.Y, analyzer.GetLeftShinTilt(), -1d);
        DiagramPainter.DrawLineSegment(graphics, scale, rightFoot, kneeLevel.Y, analyzer.GetRightShinTilt(), -1d);

        // The hip line is centered between the two hips. The Y of the vector it returns is
        // subtracted for the left thigh end and added for the right, so the two thigh ends differ
        // in height by twice that Y.
        XPoint hipCenter = new XPoint(0.5 * (leftHip.X + rightHip.X), hipLevel.Y);
        XVector hipTilt = DiagramPainter.DrawTangentLine(graphics, scale, hipCenter, rightHip.X - leftHip.X, analyzer.GetHipLevelCheck(), -1d);
        XPoint leftHipEnd = DiagramPainter.DrawLineSegment(graphics, scale, leftKnee, hipCenter.Y - hipTilt.Y, analyzer.GetLeftThighTilt(), -1d);
        XPoint rightHipEnd = DiagramPainter.DrawLineSegment(graphics, scale, rightKnee, hipCenter.Y + hipTilt.Y, analyzer.GetRightThighTilt(), -1d);

        // The torso starts at hip height, moved horizontally from the hip anchor by the negated
        // hips middle point times unitsPerValue. With 2 units per value, a middle point of 3 moves
        // it 6 units left.
        XPoint torsoBase = new XPoint(hipLevel.X + -1d * analyzer.GetHipsMiddlePoint().Value * unitsPerValue, hipLevel.Y);
        XPoint shoulderCenter = DiagramPainter.DrawLineSegment(graphics, scale, torsoBase, shoulderLevel.Y, analyzer.GetTorsoAlignmentCheck(), -1d);

        // The two anchors mark the shoulder center and one side, so their distance is half the
        // shoulder width and is doubled for the line.
        XVector shoulderHalfWidth = shoulderLevel - shoulderSide;
        XVector shoulderTilt = DiagramPainter.DrawTangentLine(graphics, scale, shoulderCenter, shoulderHalfWidth.Length * 2d, analyzer.GetShoulderLevelCheck(), -1d);
        // The neck starts at shoulderCenter, the end point of the torso segment, and its own end
        // point places the head dot and label.
        XPoint headTop = DiagramPainter.DrawLineSegment(graphics, scale, shoulderCenter, headLevel.Y, analyzer.GetNeckAlignmentCheck(), -1d);

        DiagramPainter.DrawPivotDots(graphics, scale, leftFoot);
        DiagramPainter.DrawPivotDots(graphics, scale, rightFoot);
        DiagramPainter.DrawPivotDots(graphics, scale, leftKnee);
        DiagramPainter.DrawPivotDots(graphics, scale, rightKnee);
        DiagramPainter.DrawPivotDots(graphics, scale, leftHipEnd);
        DiagramPainter.DrawPivotDots(graphics, scale, rightHipEnd);
        DiagramPainter.DrawPivotDots(graphics, scale, shoulderCenter);
        DiagramPainter.DrawPivotDots(graphics, scale, headTop);

        DiagramPainter.DrawEndMarker(graphics, scale, leftHipEnd, DiagramPainter.Orientation.Start, analyzer.GetHipLevelCheck(), -1d, GetCulture());
        DiagramPainter.DrawDimensionLabel(graphics, scale, torsoBase, shoulderCenter, analyzer.GetTorsoAlignmentCheck(), -1d, GetCulture());
        // The shoulder marker sits at shoulderCenter plus the vector returned when the shoulder
        // line was drawn.
        DiagramPainter.DrawEndMarker(graphics, scale, shoulderCenter + shoulderTilt, DiagramPainter.Orientation.End, analyzer.GetShoulderLevelCheck(), -1d, GetCulture());
        DiagramPainter.DrawDimensionLabel(graphics, scale, shoulderCenter, headTop, analyzer.GetNeckAlignmentCheck(), -1d, GetCulture());
        DiagramPainter.DrawSideLabel(graphics, scale, rightHipEnd, DiagramPainter.Side.Left, analyzer.GetHipsMiddlePoint(), -1d, GetCulture());
        DiagramPainter.DrawSideLabel(graphics, scale, headTop, DiagramPainter.Side.Right, analyzer.GetHeadTopPoint(), -1d, GetCulture());
    }
}
