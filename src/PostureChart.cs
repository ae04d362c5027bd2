/*
 * Draws a chart of left and right knee, left and right shoulder and hip series over a time axis,
 * centred on the graphics origin, with lateral and medial Y-axis labels and an optional legend.
 * The constructor stores the series and box size, then sets defaults through the setters: labels
 * shown, legend offset (5, 0), not flipped. Draw sets the X range from the five body series' keys
 * and the Y range from every series' values, then draws both axes, each supplied series and, if
 * enabled, the legend. Any body series may be null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PdfSharp.Drawing;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;

internal sealed class PostureChart : DrawableElement
{
	private readonly AssessmentBundle assessment;
	private readonly DataSeries<double> leftKnee;
	private readonly DataSeries<double> rightKnee;
	private readonly DataSeries<double> leftShoulder;
	private readonly DataSeries<double> rightShoulder;
	private readonly DataSeries<double> hips;
	private readonly double width;
	private readonly double height;
	private readonly string title;
	private readonly DataSeries<double>[] extraSeries;
	private bool showLabels;
	private double offsetX;
	private double offsetY;
	private bool flipped;

	public PostureChart(AssessmentBundle assessment, CultureInfo culture, string title, DataSeries<double> leftKnee, DataSeries<double> rightKnee, DataSeries<double> leftShoulder, DataSeries<double> rightShoulder, DataSeries<double> hips, double width, double height, params DataSeries<double>[] extraSeries) : base(culture)
	{
		this.assessment = assessment;
		this.title = title;
		this.leftKnee = leftKnee;
		this.rightKnee = rightKnee;
		this.leftShoulder = leftShoulder;
		this.rightShoulder = rightShoulder;
		this.hips = hips;
		this.width = width;
		this.height = height;
		// A null params array becomes empty, so the Select in Draw can always enumerate
		// extraSeries.
		this.extraSeries = extraSeries != null ? extraSeries : new DataSeries<double>[0];
		SetShowLabels(true);
		SetOffsetX(5.0);
		SetOffsetY(0.0);
		SetFlipped(false);
	}

	public bool GetShowLabels()
	{
		return showLabels;
	}

	public void SetShowLabels(bool value)
	{
		showLabels = value;
	}

	public double GetOffsetX()
	{
		return offsetX;
	}

	public void SetOffsetX(double value)
	{
		offsetX = value;
	}

	public double GetOffsetY()
	{
		return offsetY;
	}

	public void SetOffsetY(double value)
	{
		offsetY = value;
	}

	public bool GetFlipped()
	{
		return flipped;
	}

	public void SetFlipped(bool value)
	{
		flipped = value;
	}

	public override void Draw(XGraphics graphics, DrawContext context)
	{
		// The plot box is centred on the origin, so width 100 gives an X span of -50 to 50 and
		// height 60 a Y span of -30 to 30.
		ChartPainter painter = new ChartPainter(graphics, -width / 2.0, -height / 2.0, width, height, Culture);
		painter.SetShowYLabels(true);
		painter.SetTickScale(100.0);
		ChartPainter styled = painter.WithAxisPen(ReportStyle.FaintLine).WithTextBrush(ReportStyle.NormalLabelStyle).WithTickLength(ReportStyle.MinScale)
			.SetLeaderLength(ReportStyle.MaxScale);
		// Missing series leave null slots here. Only the five body series set the X range.
		IEnumerable<double>[] keys = new IEnumerable<double>[5];
		keys[0] = leftKnee?.GetKeys();
		keys[1] = rightKnee?.GetKeys();
		keys[2] = leftShoulder?.GetKeys();
		keys[3] = rightShoulder?.GetKeys();
		keys[4] = hips?.GetKeys();
		ChartPainter scaled = styled.ScaleToSeries(keys);
		// The Y range spans the extra series plus the body series. Extra series can therefore
		// widen the vertical scale even though Draw never plots them.
		scaled.ScaleYToSeries(extraSeries.Select<DataSeries<double>, IEnumerable<double>>(series => series?.GetValues()).Concat(new IEnumerable<double>[5]
			{
				leftKnee?.GetValues(),
				rightKnee?.GetValues(),
				leftShoulder?.GetValues(),
				rightShoulder?.GetValues(),
				hips?.GetValues()
			}).ToArray())
			.DrawXAxis(20, null, Localize(() => Resources.TimeAxisLabel))
			.DrawYAxis(4, Localize(() => Resources.LateralLabel), Localize(() => Resources.MedialLabel));
		// Each body series is drawn only when supplied. It uses the same pen as its legend entry
		// below, so any pen change must be made in both places.
		if (leftKnee != null)
		{
			painter.DrawSeries(ReportStyle.ActiveAlertLine, leftKnee, null, 0.0, 0.0);
		}
		if (rightKnee != null)
		{
			painter.DrawSeries(ReportStyle.ActiveBlueLine, rightKnee, null, 0.0, 0.0);
		}
		if (leftShoulder != null)
		{
			painter.DrawSeries(ReportStyle.OrangeDottedLine, leftShoulder, null, 0.0, 0.0);
		}
		if (rightShoulder != null)
		{
			painter.DrawSeries(ReportStyle.GreenDotDashLine, rightShoulder, null, 0.0, 0.0);
		}
		if (hips != null)
		{
			painter.DrawSeries(ReportStyle.BlueThinLine, hips, null, 0.0, 0.0);
		}
		// The legend has two rows just below the box, at height/2 + 6 and height/2 + 11. Its three
		// columns sit 0, 35 and 68 units right of the left edge plus offsetX. With width 100,
		// height 60 and the defaults, Left knee lands at (-45, 36). Entries are drawn even for
		// series that are null.
		if (GetShowLabels())
		{
			painter.DrawLeaderLabel(ReportStyle.ActiveAlertLine, Localize(() => Resources.LeftKnee), GetOffsetX() - width / 2.0, GetOffsetY() + 6.0 + height / 2.0)
				.DrawLeaderLabel(ReportStyle.ActiveBlueLine, Localize(() => Resources.RightKnee), GetOffsetX() - width / 2.0, GetOffsetY() + 11.0 + height / 2.0)
				.DrawLeaderLabel(ReportStyle.OrangeDottedLine, Localize(() => Resources.LeftShoulder), GetOffsetX() - width / 2.0 + 35.0, GetOffsetY() + 6.0 + height / 2.0)
				.DrawLeaderLabel(ReportStyle.GreenDotDashLine, Localize(() => Resources.RightShoulder), GetOffsetX() - width / 2.0 + 35.0, GetOffsetY() + 11.0 + height / 2.0)
				.DrawLeaderLabel(ReportStyle.BlueThinLine, Localize(() => Resources.Hips), GetOffsetX() - width / 2.0 + 68.0, GetOffsetY() + 6.0 + height / 2.0);
		}
	}
}
