/*
 * Draws report page 6 for the standing side bend. It places a figure with an optional exercise
 * label, an image, a centre-of-mass caption and a posture summary on the left. A paragraph states
 * the stand-still duration in whole seconds. Two time charts show the sideways shift of hand,
 * shoulder, hips and centre of mass for each side, each with a value table beside it. Right-side
 * values are negated in both the charts and the tables, and both charts share one vertical scale.
 * The page also holds threshold predicates that compare tilt, rotation and ratio values with fixed
 * limits.
 */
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
	public const int PageNumber = 6;

	private readonly Gender _gender;
	/// <summary>
	/// Both limits are inclusive: a tilt of exactly 10 or a score of exactly 15 still passes
	/// NotTooMuch.
	/// </summary>
	private readonly double _tooMuchTilt = 10;
	private readonly double _tooMuchRotation = 15;

	public StandingSideBendReport(AssessmentBundle assessmentBundle, CultureInfo cultureInfo, string name, Gender gender)
		: base(assessmentBundle, cultureInfo, name)
	{
		_gender = gender;
	}

	protected override string HeaderText => Localize(() => Resources.StandingSideBendPage);

	protected override void DrawBody(XGraphics graphics, DrawContext context)
	{
		// When side-bend mode is active, the figure moves down by 0.7 of a tick length. The label
		// is then centred at the figure's old top, y 30, and at x 28 + 15 = 43, the middle of the
		// 30-wide image column.
		var center = 0.7 * ReportStyle.TickLength;
		double imageY_bottom = 30;
		double imageX = 28;
		double imageWidth = 30;

		if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.SideBend)) {
			imageY_bottom += center;

			XGraphicsExtensions.DrawCentered(new ExerciseLabelRenderer(Culture), graphics, new XPoint(imageX + 0.5 * imageWidth, imageY_bottom - center),
				new XSize(ReportStyle.RightMargin, ReportStyle.TickLength), true);
		}

		XGraphicsExtensions.DrawFitted(new SideBendFigure(Bundle, _gender, Culture), graphics, new XRect(imageX, imageY_bottom, imageWidth, ReportStyle.ChartHeight), true);
		XGraphicsExtensions.DrawCentered(new ImagePainter(Bundle, Culture), graphics, new XPoint(40, 110),
			new XSize(ReportStyle.LeftMargin, ReportStyle.LeftMargin), true);

		DrawCForm(graphics, 40, 137.5);

		XGraphicsExtensions.DrawCentered(new PostureSummaryRenderer(Bundle, Culture), graphics, new XPoint(40, 165), new XSize(ReportStyle.LeftMargin, ReportStyle.LeftMargin), true);

		var text = Localize(() => Resources.StandingSideBendPageTopText);
		var range = Bundle.GetStandStillFaceView().PoseSignal().Value;
		// The duration is rounded to whole seconds before formatting, so 4.6 appears as 5 in the
		// first placeholder of the localized text.
		var formattedText = string.Format(text, (int)Math.Round(range.DurationSeconds()));

		GraphicsExtensions.DrawParagraph(graphics, ReportStyle.NormalLabelStyle, new XRect(73, 30, 110, 40), formattedText, XParagraphAlignment.Left);
		DrawBendCharts(graphics);
		// Each table's y matches its chart's top, 90 for the left chart and 145 for the right, so
		// each table sits beside its chart.
		DrawStats(graphics, 198, 90, SideBendSide.Left);
		DrawStats(graphics, 198, 145, SideBendSide.Right);
	}

	/// <summary>
	/// A table right of a side's chart: the largest sideways shifts of hand, shoulder and hips in
	/// whole centimetres, mirrored for the right side as in its chart, and the centre-of-mass
	/// score at the side's limit frame, under a caption that names the side.
	/// </summary>
	private void DrawStats(XGraphics graphics, double x, double y, SideBendSide side)
	{
		var exercise = Bundle.GetSideBend();
		var left = side == SideBendSide.Left;
		// The sign mirrors the right side the same way DrawBendCharts negates its series. A
		// right-hand extent of -0.123 becomes 12.3 and is shown as 12, while the centre-of-mass
		// score is only rounded.
		var sign = left ? 1.0 : -1.0;
		var hand = left ? exercise.ComputeLeftHandExtent() : exercise.ComputeRightHandExtent();
		var shoulder = left ? exercise.ComputeLeftShoulderExtent() : exercise.ComputeRightShoulderExtent();
		var hips = left ? exercise.ComputeLeftHipExtent() : exercise.ComputeRightHipExtent();
		var centerOfMass = left ? exercise.ComputeLeftAnkleScore() : exercise.ComputeRightAnkleScore();

		DrawValueTable(graphics, x, y, new double[] { 55, 20 }, left ? Localize(() => Resources.Left) : Localize(() => Resources.Right),
			new[] {
				left ? Localize(() => Resources.LeftHand) : Localize(() => Resources.RightHand),
				left ? Localize(() => Resources.LeftShoulder) : Localize(() => Resources.RightShoulder),
				Localize(() => Resources.Hips),
				Localize(() => Resources.CenterOfMass)
			},
			new[] {
				((int)Math.Round(sign * hand * 100)).ToString(Culture),
				((int)Math.Round(sign * shoulder * 100)).ToString(Culture),
				((int)Math.Round(sign * hips * 100)).ToString(Culture),
				((int)Math.Round(centerOfMass)).ToString(Culture)
			});
	}

	private enum SideBendSide
	{
		Left,
		Right
	}

	private void DrawCForm(XGraphics graphics, double left, double top)
	{
		// The caption is centred on the given point, which DrawBody places at y 137.5, between the
		// image at 110 and the posture summary at 165.
		GraphicsExtensions.DrawAlignedText(graphics, ReportStyle.NormalLabelStyle, left, top, Localize(() => Resources.CenterOfMass), XStringAlignment.Center, XLineAlignment.Center);
	}

	public void DrawBendCharts(XGraphics graphics)
	{
		// Values are multiplied by 100 so they match the tables. Right-side series are also
		// negated so their values read in the same direction as the left ones.
		var middle = Bundle.GetSideBend().GetLeftAnkleRange().Value.Map(v => v * 100);
		var leftHand = Bundle.GetSideBend().GetLeftHandRange().Value.Map(v => v * 100);
		var leftShoulder = Bundle.GetSideBend().GetLeftShoulderRange().Value.Map(v => v * 100);
		var hips = Bundle.GetSideBend().GetLeftHipRange().Value.Map(v => v * 100);

		var middleRight = Bundle.GetSideBend().GetRightAnkleRange().Value.Map(v => -v * 100);
		var rightHand = Bundle.GetSideBend().GetRightHandRange().Value.Map(v => -v * 100);
		var rightShoulder = Bundle.GetSideBend().GetRightShoulderRange().Value.Map(v => -v * 100);
		var hipsRight = Bundle.GetSideBend().GetRightHipRange().Value.Map(v => -v * 100);

		var leftChart = new ChartPainter(graphics, 73, 90, 110, 40, Culture);
		leftChart.SetShowYLabels(true);
		// The X range comes only from this chart's own series keys. The Y range comes from all
		// eight series, so both charts share one vertical scale and their shifts can be compared.
		leftChart.WithAxisPen(ReportStyle.FaintLine)
			.WithTextBrush(ReportStyle.NormalLabelStyle)
			.WithTickLength(ReportStyle.MinScale)
			.SetLeaderLength(ReportStyle.MaxScale * 0.8)
			.ScaleToSeries(new IEnumerable<double>[] {middle?.GetKeys(), leftHand?.GetKeys(), leftShoulder?.GetKeys(), hips?.GetKeys()})
			.ScaleYToSeries(new IEnumerable<double>[] {middle?.GetValues(), leftHand?.GetValues(), leftShoulder?.GetValues(), hips?.GetValues(), middleRight?.GetValues(), rightHand?.GetValues(), rightShoulder?.GetValues(), hipsRight?.GetValues()})
			.DrawXAxis(20, null, Localize(() => Resources.TimeAxisLabel))
			.DrawYAxis(4, Localize(() => Resources.Left), Localize(() => Resources.Right))
			.DrawSeries(ReportStyle.AlertLine, leftHand, Localize(() => Resources.LeftHand), 73, 135)
			.DrawSeries(ReportStyle.OrangeDottedLine, leftShoulder, Localize(() => Resources.LeftShoulder), 103, 135)
			.DrawSeries(ReportStyle.BlueThinLine, hips, Localize(() => Resources.Hips), 137, 135)
			.DrawSeries(ReportStyle.MagentaDashedLine, middle, Localize(() => Resources.CenterOfMass), 161, 135);

		var rightChart = new ChartPainter(graphics, 73, 145, 110, 40, Culture);
		rightChart.SetShowYLabels(true);
		// The Y axis end labels are swapped compared with the left chart. Centre of mass and hips
		// reuse the left chart's line styles, so here they are drawn with no legend entry.
		rightChart.WithAxisPen(ReportStyle.FaintLine)
			.WithTextBrush(ReportStyle.NormalLabelStyle)
			.WithTickLength(ReportStyle.MinScale)
			.SetLeaderLength(ReportStyle.MaxScale * 0.8)
			.ScaleToSeries(new IEnumerable<double>[] {middleRight?.GetKeys(), rightHand?.GetKeys(), rightShoulder?.GetKeys(), hipsRight?.GetKeys()})
			.ScaleYToSeries(new IEnumerable<double>[] {middle?.GetValues(), leftHand?.GetValues(), leftShoulder?.GetValues(), hips?.GetValues(), middleRight?.GetValues(), rightHand?.GetValues(), rightShoulder?.GetValues(), hipsRight?.GetValues()})
			.DrawXAxis(20, null, Localize(() => Resources.TimeAxisLabel))
			.DrawYAxis(4, Localize(() => Resources.Right), Localize(() => Resources.Left))
			.DrawSeries(ReportStyle.MagentaDashedLine, middleRight, null, 0, 0)
			.DrawSeries(ReportStyle.BlueDashedLine, rightHand, Localize(() => Resources.RightHand), 73, 140)
			.DrawSeries(ReportStyle.GreenDotDashLine, rightShoulder, Localize(() => Resources.RightShoulder), 103, 140)
			.DrawSeries(ReportStyle.BlueThinLine, hipsRight, null, 0, 0);
	}

	/// <summary>
	/// Returns the percentage by which median differs from other, relative to other's magnitude;
	/// median 12 and other -10 give 220. An other of zero, or one no larger than double.Epsilon in
	/// size, returns double.MaxValue instead of dividing.
	/// </summary>
	private double Difference(double median, double other)
	{
		var divider = other;
		if (Math.Abs(divider) <= double.Epsilon) {
			return double.MaxValue;
		}
		return ((median - other) / Math.Abs(other)) * 100;
	}

	/// <summary>
	/// Returns false only when the two signs differ and either magnitude exceeds 1. Rotation 2 with
	/// tilt -0.5 fails, rotation 0.5 with tilt -0.5 passes, and rotation 0 with tilt 3 fails
	/// because a sign of 0 differs from 1.
	/// </summary>
	private bool Balanced(double rotation, double tilt)
	{
		if ((Math.Sign(rotation) != Math.Sign(tilt)) && ((Math.Abs(rotation) > 1) || (Math.Abs(tilt) > 1))) {
			return false;
		}
		return true;
	}

	private bool NotTooMuch(double tilt, double rotation, double quotientCenterMembrane)
	{
		// Tilt is checked against the 10 limit, while rotation and the ratio both go through the
		// single-value overload with the 15 limit. Tilt -8, rotation 12 and ratio 16 therefore
		// return false.
		if (Math.Abs(tilt) <= _tooMuchTilt && NotTooMuch(rotation) && NotTooMuch(quotientCenterMembrane)) {
			return true;
		}
		return false;
	}

	private bool NotTooMuch(double score)
	{
		return Math.Abs(score) <= _tooMuchRotation;
	}
}
