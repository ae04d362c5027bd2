/*
 * Draws the right-leg squat figure of a posture report with PdfSharp's XGraphics. Layout and
 * drawing both check whether the assessment bundle has squat-right data. Without it, the layout
 * adds an empty state and DrawContent only draws a not-estimated overlay at the hips anchor. With
 * data, it measures callouts for the hips, both shoulders and the knee, draws a dot at each
 * anchor, then draws the callouts. A failure overlay comes first when reportable failures exist.
 */
using PdfSharp.Drawing;

internal sealed class SquatRightFigure : ReportOverlayBase
{
    public SquatRightFigure(Gallabex.PostureAssessment.AssessmentBundle bundle, Gallabex.BaseDataTypes.Gender gender, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.GenderLabelFor(gender))
    {
    }

    protected override void ApplyLayout()
    {
        base.ApplyLayout();
        if (!HasStillnessData())
        {
            DrawEmptyState();
        }
    }

    private bool HasStillnessData()
    {
        return GetBundle().HasSquatRight();
    }

    /// <summary>
    /// True when squat failures are reportable, or when there is no right-leg squat.
    /// </summary>
    private bool HasFailedExercises()
    {
        if (HasReportableFailures(GetBundle().GetSquatRightFailures()))
        {
            return true;
        }
        return !GetBundle().HasSquatRight();
    }

    protected override void DrawContent(XGraphics graphics)
    {
        XPoint hips = GetAnchorPoint(StringTable.Resolve(1922786578));
        double scale = GetAnchorValue(StringTable.Resolve(1922786294));
        if (!HasStillnessData())
        {
            DrawNotEstimatedOverlay(graphics, hips.X, hips.Y, scale);
            return;
        }

        // Here the bundle always has squat-right data, so only reportable failures make this true.
        bool failed = HasFailedExercises();
        if (failed)
        {
            DrawFailedExercisesOverlay(graphics, scale);
        }

        SquatRightKneeAssessment analyzer = GetBundle().GetSquatRight();
        XPoint shoulderLeft = GetAnchorPoint(StringTable.Resolve(1922786009));
        XPoint shoulderRight = GetAnchorPoint(StringTable.Resolve(1922786623));
        XPoint knee = GetAnchorPoint(StringTable.Resolve(1922787269));
        XPoint reference = GetAnchorPoint(StringTable.Resolve(1922786596));

        XVector referenceDistance = hips - reference;
        // Pixels per unit come from the hips-to-reference distance over the stand-still hips
        // value: 200 px over 0.8 gives 250. Value throws if that nullable has no value.
        double pixelsPerUnit = referenceDistance.Length / GetBundle().GetStandStill().GetHipsMiddleValue().Value;

        // All four bounds are measured before anything is drawn and are handed to the callouts for
        // placement.
        XRect hipsBounds = DiagramPainter.MeasurePointBounds(graphics, scale, hips, analyzer.HipsMiddle(), pixelsPerUnit, true);
        XRect shoulderLeftBounds = DiagramPainter.MeasurePointBounds(graphics, scale, shoulderLeft, analyzer.ShoulderLeft(), pixelsPerUnit, true);
        XRect shoulderRightBounds = DiagramPainter.MeasurePointBounds(graphics, scale, shoulderRight, analyzer.ShoulderRight(), pixelsPerUnit, true);
        XRect kneeBounds = DiagramPainter.MeasurePointBounds(graphics, scale, knee, analyzer.KneeTracker(), pixelsPerUnit, true);

        // The dots are drawn before the callouts, so the callouts paint over them.
        DiagramPainter.DrawPivotDots(graphics, scale, hips);
        DiagramPainter.DrawPivotDots(graphics, scale, shoulderLeft);
        DiagramPainter.DrawPivotDots(graphics, scale, shoulderRight);
        DiagramPainter.DrawPivotDots(graphics, scale, knee);

        // The last argument is false whenever the failure overlay was drawn.
        DiagramPainter.DrawEndCallout(graphics, scale, hips, hipsBounds, DiagramPainter.AnchorPosition.Right,
            analyzer.HipsMiddle(), analyzer.HipsToCenterAngle(), true, GetCulture(), !failed);
        DiagramPainter.DrawEndCallout(graphics, scale, shoulderLeft, shoulderLeftBounds, DiagramPainter.AnchorPosition.RightTop,
            analyzer.ShoulderLeft(), analyzer.ShoulderLeftToCenterAngle(), true, GetCulture(), !failed);
        DiagramPainter.DrawEndCallout(graphics, scale, shoulderRight, shoulderRightBounds, DiagramPainter.AnchorPosition.LeftTop,
            analyzer.ShoulderRight(), analyzer.ShoulderRightToCenterAngle(), true, GetCulture(), !failed);
        // The knee callout pairs the knee tracker with DepthAnalyzer rather than an angle.
        DiagramPainter.DrawEndCallout(graphics, scale, knee, kneeBounds, DiagramPainter.AnchorPosition.LeftBottom,
            analyzer.KneeTracker(), analyzer.DepthAnalyzer(), true, GetCulture(), !failed);
    }
}
