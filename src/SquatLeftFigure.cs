/*
 * Draws the left-squat figure of a PDF report on a layout from ReportOverlayBase. Without
 * left-squat data it shows an empty state and a not-estimated overlay at the hip anchor. Otherwise
 * it draws a failure overlay when needed, then a pivot dot and a callout for the hips, both
 * shoulders and the knee, placed at named anchor points and sized by a distance ratio.
 */
using PdfSharp.Drawing;

internal sealed class SquatLeftFigure : ReportOverlayBase
{
	public SquatLeftFigure(Gallabex.PostureAssessment.AssessmentBundle bundle, Gallabex.BaseDataTypes.Gender gender, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.GenderLabelFor(gender))
	{
	}

	protected override void ApplyLayout()
	{
		base.ApplyLayout();
		// The base layout runs first, and the empty state is added on top of it only when there is
		// no left-squat data.
		if(!doRenderCameraView()) DrawEmptyState();
	}
	private bool doRenderCameraView()
	{
		return GetBundle().HasSquatLeft();
	}
	private bool allRefIsEnabled()
	{
		// True when there are reportable failures or no left-squat data. DrawContent calls this
		// only after confirming the data exists, so there it reduces to the failure check.
		if(ReportOverlayBase.HasReportableFailures(GetBundle().GetSquatLeftFailures())) return true;
		return !GetBundle().HasSquatLeft();
	}
	protected override void DrawContent(XGraphics graphics)
	{
		XPoint hips  = GetAnchorPoint(StringTable.Resolve(1922786578));
		double scale = GetAnchorValue(StringTable.Resolve(1922786294));
		// Returns before any assessment is read, since without left-squat data there is nothing to
		// measure.
		if(!doRenderCameraView()) { DrawNotEstimatedOverlay(graphics, hips.X, hips.Y, scale); return; }
		bool hasFailures = allRefIsEnabled();
		if(hasFailures) DrawFailedExercisesOverlay(graphics, scale);

		SquatLeftAssessment assessment = GetBundle().GetSquatLeft();
		XPoint shoulderLeft  = GetAnchorPoint(StringTable.Resolve(1922786009));
		XPoint shoulderRight = GetAnchorPoint(StringTable.Resolve(1922786623));
		XPoint knee          = GetAnchorPoint(StringTable.Resolve(1922787285));
		XPoint reference     = GetAnchorPoint(StringTable.Resolve(1922786596));
		XVector diff   = hips - reference;

		// Distance from hips to reference relative to the hip height. For example, a distance of 120
		// and a hip height of 0.9 give about 133 per unit.
		double ratio = diff.Length / GetBundle().GetStandStill().GetHipsMiddleValue().Value;
		// All four label bounds are measured first, with the same scale and ratio, because each
		// callout below needs its point's bounds.
		XRect hipsView          = DiagramPainter.MeasurePointBounds(graphics, scale,          hips, assessment.HipsMiddle(),     ratio, true);
		XRect shoulderLeftView  = DiagramPainter.MeasurePointBounds(graphics, scale,  shoulderLeft, assessment.ShoulderLeft(),   ratio, true);
		XRect shoulderRightView = DiagramPainter.MeasurePointBounds(graphics, scale, shoulderRight, assessment.ShoulderRight(),  ratio, true);
		XRect kneeView          = DiagramPainter.MeasurePointBounds(graphics, scale,          knee, assessment.GetKneeCheck(),   ratio, true);

		// Dots are drawn before callouts, so where they overlap the callouts are painted over
		// them.
		DiagramPainter.DrawPivotDots(graphics, scale,          hips);
		DiagramPainter.DrawPivotDots(graphics, scale,  shoulderLeft);
		DiagramPainter.DrawPivotDots(graphics, scale, shoulderRight);
		DiagramPainter.DrawPivotDots(graphics, scale,          knee);

		// Each callout sits on a different side of its point. The last argument is false whenever
		// the failure overlay was drawn.
		DiagramPainter.DrawEndCallout(graphics, scale,          hips,          hipsView, DiagramPainter.AnchorPosition.Right,       assessment.HipsMiddle(),    assessment.HipsToCenterAngle(),          true, GetCulture(), !hasFailures);
		DiagramPainter.DrawEndCallout(graphics, scale,  shoulderLeft,  shoulderLeftView, DiagramPainter.AnchorPosition.RightTop,    assessment.ShoulderLeft(),  assessment.ShoulderLeftToCenterAngle(),  true, GetCulture(), !hasFailures);
		DiagramPainter.DrawEndCallout(graphics, scale, shoulderRight, shoulderRightView, DiagramPainter.AnchorPosition.LeftTop,     assessment.ShoulderRight(), assessment.ShoulderRightToCenterAngle(), true, GetCulture(), !hasFailures);
		// The knee callout passes the posture check where the other callouts pass an angle to the
		// centre.
		DiagramPainter.DrawEndCallout(graphics, scale,          knee,          kneeView, DiagramPainter.AnchorPosition.RightBottom, assessment.GetKneeCheck(),  assessment.GetPostureCheck(),            true, GetCulture(), !hasFailures);
	}
}
