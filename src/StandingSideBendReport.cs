using System;
using System.Collections.Generic;
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;

public sealed partial class StandingSideBendReport : ReportPage
{
	private readonly Gender _gender;
	private readonly double _tooMuchTilt = 10;
	private readonly double _tooMuchRotation = 15;

	public StandingSideBendReport(AssessmentBundle assessmentBundle, CultureInfo cultureInfo, string name, Gender gender)
		: base(assessmentBundle, cultureInfo, name)
	{
		_gender = gender;
	}

	protected override string HeaderText => GetResourceString(() => Resources.StandingSideBendPage);

	protected override void RenderPage(XGraphics graphics, DrawContext context)
	{
		// When side-bend mode is on, the image moves down by 0.7 tick lengths. The label is drawn
		// at the unshifted bottom (30 plus the shift, minus the shift), above the image.
		var center = 0.7 * ReportStyle.TickLength;
		double imageY_bottom = 30;
		double imageX = 28;
		double imageWidth = 30;

		if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.SideBend)) {
			imageY_bottom += center;

			XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(cultureInfo), graphics, new XPoint(imageX + 0.5 * imageWidth, imageY_bottom - center),
				new XSize(ReportStyle.RightMargin, ReportStyle.TickLength), true);
		}

		XGraphicsExtensions.DrawFitted(new AngleMarkerRenderer(Bundle, _gender, cultureInfo), graphics, new XRect(imageX, imageY_bottom, imageWidth, ReportStyle.ChartHeight), true);
		XGraphicsExtensions.DrawCentered(new ImagePainter(Bundle, cultureInfo), graphics, new XPoint(40, 110),
			new XSize(ReportStyle.LeftMargin, ReportStyle.LeftMargin), true);

		DrawCForm(graphics, 40, 137.5);

		XGraphicsExtensions.DrawCentered(new PostureSummaryRenderer(Bundle, cultureInfo), graphics, new XPoint(40, 165), new XSize(ReportStyle.LeftMargin, ReportStyle.LeftMargin), true);

		var text = GetResourceString(() => Resources.StandingSideBendPageTopText);
		var range = Bundle.GetFaceTracker().GetFrameRange().Value;
		// Duration is rounded to whole seconds before formatting, e.g. 12.6 s prints as 13.
		var formattedText = string.Format(text, (int)Math.Round(range.DurationSeconds()));

		GraphicsExtensions.DrawParagraph(graphics, ReportStyle.NormalLabelStyle, new XRect(73, 30, 110, 40), formattedText, XParagraphAlignment.Left);
		DrawBendCharts(graphics);
		// Left and right stats share the top coordinates of the left and right charts (90 and
		// 145).
		DrawStats(graphics, 198, 90, SideBendSide.Left, true);
		DrawStats(graphics, 198, 145, SideBendSide.Right, true);
	}

	private void DrawCForm(XGraphics graphics, double left, double top)
	{
		GraphicsExtensions.DrawAlignedText(graphics, ReportStyle.NormalLabelStyle, left, top, GetResourceString(() => Resources.CenterOfMass), XStringAlignment.Center, XLineAlignment.Center);
	}

	public void DrawBendCharts(XGraphics graphics)
	{
		// Values are scaled by 100. Right-side values are also negated to mirror them against the
		// left, and the right chart swaps its Left/Right axis labels to match.
		var middle = Bundle.GetPoseSettings().GetCenterOfMassLeft().Value.Map(v => v * 100);
		var leftHand = Bundle.GetPoseSettings().GetLeftHand().Value.Map(v => v * 100);
		var leftShoulder = Bundle.GetPoseSettings().GetLeftShoulder().Value.Map(v => v * 100);
		var hips = Bundle.GetPoseSettings().GetHipsLeft().Value.Map(v => v * 100);

		var middleRight = Bundle.GetPoseSettings().GetCenterOfMassRight().Value.Map(v => -v * 100);
		var rightHand = Bundle.GetPoseSettings().GetRightHand().Value.Map(v => -v * 100);
		var rightShoulder = Bundle.GetPoseSettings().GetRightShoulder().Value.Map(v => -v * 100);
		var hipsRight = Bundle.GetPoseSettings().GetHipsRight().Value.Map(v => -v * 100);

		var leftChart = new ChartPainter(graphics, 73, 90, 110, 40, cultureInfo);
		leftChart.SetShowYLabels(true);
		// X range comes from this side's series only, but Y range spans all eight series, so both
		// charts share one vertical scale and can be compared directly.
		leftChart.WithAxisPen(ReportStyle.FaintLine)
			.WithTextBrush(ReportStyle.NormalLabelStyle)
			.WithTickLength(ReportStyle.MinScale)
			.SetLeaderLength(ReportStyle.MaxScale * 0.8)
			.ScaleToSeries(new IEnumerable<double>[] {middle?.GetKeys(), leftHand?.GetKeys(), leftShoulder?.GetKeys(), hips?.GetKeys()})
			.ScaleYToSeries(new IEnumerable<double>[] {middle?.GetValues(), leftHand?.GetValues(), leftShoulder?.GetValues(), hips?.GetValues(), middleRight?.GetValues(), rightHand?.GetValues(), rightShoulder?.GetValues(), hipsRight?.GetValues()})
			.DrawXAxis(20, null, GetResourceString(() => Resources.TimeAxisLabel))
			.DrawYAxis(4, GetResourceString(() => Resources.Left), GetResourceString(() => Resources.Right))
			.DrawSeries(ReportStyle.AlertLine, leftHand, GetResourceString(() => Resources.LeftHand), 73, 135)
			.DrawSeries(ReportStyle.OrangeDottedLine, leftShoulder, GetResourceString(() => Resources.LeftShoulder), 103, 135)
			.DrawSeries(ReportStyle.BlueThinLine, hips, GetResourceString(() => Resources.Hips), 137, 135)
			.DrawSeries(ReportStyle.MagentaDashedLine, middle, GetResourceString(() => Resources.CenterOfMass), 161, 135);

		var rightChart = new ChartPainter(graphics, 73, 145, 110, 40, cultureInfo);
		rightChart.SetShowYLabels(true);
		// Centre of mass and hips use the same pens as on the left chart and pass no label, so the
		// left chart's legend names them for both.
		rightChart.WithAxisPen(ReportStyle.FaintLine)
			.WithTextBrush(ReportStyle.NormalLabelStyle)
			.WithTickLength(ReportStyle.MinScale)
			.SetLeaderLength(ReportStyle.MaxScale * 0.8)
			.ScaleToSeries(new IEnumerable<double>[] {middleRight?.GetKeys(), rightHand?.GetKeys(), rightShoulder?.GetKeys(), hipsRight?.GetKeys()})
			.ScaleYToSeries(new IEnumerable<double>[] {middle?.GetValues(), leftHand?.GetValues(), leftShoulder?.GetValues(), hips?.GetValues(), middleRight?.GetValues(), rightHand?.GetValues(), rightShoulder?.GetValues(), hipsRight?.GetValues()})
			.DrawXAxis(20, null, GetResourceString(() => Resources.TimeAxisLabel))
			.DrawYAxis(4, GetResourceString(() => Resources.Right), GetResourceString(() => Resources.Left))
			.DrawSeries(ReportStyle.MagentaDashedLine, middleRight, null, 0, 0)
			.DrawSeries(ReportStyle.BlueDashedLine, rightHand, GetResourceString(() => Resources.RightHand), 73, 140)
			.DrawSeries(ReportStyle.GreenDotDashLine, rightShoulder, GetResourceString(() => Resources.RightShoulder), 103, 140)
			.DrawSeries(ReportStyle.BlueThinLine, hipsRight, null, 0, 0);
	}

	/// <summary>
	/// Percent change of median relative to other. Dividing by |other| keeps the sign of median -
	/// other, e.g. (12, 10) gives 20 and (8, -10) gives 180. An exactly zero or subnormal other
	/// returns double.MaxValue, which fails any NotTooMuch limit.
	/// </summary>
	private double Difference(double median, double other)
	{
		var divider = other;
		if (Math.Abs(divider) <= double.Epsilon) {
			return double.MaxValue;
		}
		return ((median - other) / Math.Abs(other)) * 100;
	}

	private bool Balanced(double rotation, double tilt)
	{
		// Math.Sign(0) is 0, so rotation 0 with tilt 3 counts as opposite signs and is unbalanced.
		// Rotation 0.5 with tilt -0.5 passes, because neither exceeds 1.
		if ((Math.Sign(rotation) != Math.Sign(tilt)) && ((Math.Abs(rotation) > 1) || (Math.Abs(tilt) > 1))) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Limits are inclusive: tilt up to 10, rotation and quotient up to 15. Tilt 10 passes and 10.1
	/// fails.
	/// </summary>
	private bool NotTooMuch(double tilt, double rotation, double quotientCenterMembrane)
	{
		if (Math.Abs(tilt) <= _tooMuchTilt && NotTooMuch(rotation) && NotTooMuch(quotientCenterMembrane)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every score checked here uses the rotation limit of 15.
	/// </summary>
	private bool NotTooMuch(double score)
	{
		return Math.Abs(score) <= _tooMuchRotation;
	}
}
