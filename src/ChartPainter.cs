/*
 * Draws a centred line chart onto a PdfSharp XGraphics inside the rectangle given by Left, Top,
 * Width and Height. Callers first fix the scales, either from data through DrawRowSeries,
 * ScaleToSeries and ScaleYToSeries, or directly through SetRange and SetVerticalScale. The axes
 * and series drawn afterwards all read the shared vmin, hscale and vscale. The horizontal axis
 * runs through the vertical middle, so y values are plotted symmetrically above and below it. Most
 * methods return this so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;

internal sealed class ChartPainter : ChartBase
{
	#region Constructors

	public readonly XGraphics Graphics;
	public readonly double Left, Top, Width, Height;

	private DashedStroke pen;

	private ColorLabelStyle textBrush;

	/// <summary>
	/// vmin is the data x shown at Left, hscale is points per x unit and vscale is points per y
	/// unit. All stay 0 until a scaling call succeeds, so until then ToScreenX returns Left and
	/// ToScreenY returns the middle line for every input.
	/// </summary>
	private double vmin, hscale, vscale;

	private bool showYLabels, showXLabels;

	private double valueScale, tickScale;

	/// <summary>
	/// gap is both the tick half-length and the unit for label offsets, and decoLengh is the leader
	/// line length used by DrawLeaderLabel.
	/// </summary>
	private double gap = 1, decoLengh = 10;

	public ChartPainter(
		XGraphics gfx, double ox, double oy, double width, double height, System.Globalization.CultureInfo cult)
		: base(cult) {
		Graphics = gfx; Left = ox; Top = oy; Width = width; Height = height;
		SetShowYLabels(false); SetShowXLabels(false);
		SetValueScale(1); SetTickScale(1);
	}

	#endregion

	#region Setters

	public bool GetShowYLabels() => showYLabels;

	public void SetShowYLabels(bool v) { showYLabels = v; }

	public bool GetShowXLabels() => showXLabels;

	public void SetShowXLabels(bool v) { showXLabels = v; }

	public double GetValueScale() => valueScale;

	public void SetValueScale(double v) { valueScale = v; }

	public double GetTickScale() => tickScale;

	public void SetTickScale(double v) { tickScale = v; }

	public ChartPainter WithAxisPen(DashedStroke v) { pen = v; return this; }

	public ChartPainter WithTickLength(double v) { gap = v; return this; }

	public ChartPainter WithTextBrush(ColorLabelStyle v) { textBrush = v; return this; }

	#endregion

	#region Draw Methods

	public ChartPainter DrawXAxis(int cnt, string start, string end)
	{
		var x0 = Left;
		var x1 = Left + Width;
		var midY = Top + Height / 2;

		GraphicsExtensions.DrawStyledLine(Graphics, pen, x0, midY, x1, midY);
		if (!string.IsNullOrWhiteSpace(start))
			GraphicsExtensions.DrawAlignedText(Graphics, textBrush, x0 - gap * 3, midY, start, XStringAlignment.Far, XLineAlignment.Center);
		if (!string.IsNullOrWhiteSpace(end))
			GraphicsExtensions.DrawAlignedText(Graphics, textBrush, x1 + gap * 2, midY, end, XStringAlignment.Near, XLineAlignment.Center);

		double mm;
		if (GetShowXLabels())
		{
			// Width / hscale recovers the x span max - min. With min 0, max 10 and Width 200,
			// hscale is 20 and the label reads 10 times the value scale.
			mm = hscale > 0 ? Width / hscale : 0;
			mm *= GetValueScale();
			GraphicsExtensions.DrawAlignedText(Graphics, textBrush, x1 + gap * 2, midY + gap * 4, mm.ToString(StringTable.Resolve(1922765301), Culture), XStringAlignment.Near, XLineAlignment.Center);
		}
		if (cnt > 0)
		{
			// Ticks sit at the right end of each of cnt equal segments, so none is drawn at Left,
			// where the y axis stands.
			for (int i = 1; i <= cnt; i++)
			{
				var x = Left + Width * i / cnt;
				GraphicsExtensions.DrawStyledLine(Graphics, pen, x, midY - gap, x, midY + gap);
			}
		}
		return this;
	}

	public ChartPainter DrawYAxis(int cnt, string start, string end)
	{
		var x0 = Left;
		var y0 = Top;
		var y1 = Top + Height;

		GraphicsExtensions.DrawStyledLine(Graphics, pen, x0, y0, x0, y1);
		if (!string.IsNullOrWhiteSpace(start))
			GraphicsExtensions.DrawAlignedText(Graphics, textBrush, x0 - gap * 3, y0, start, XStringAlignment.Far, XLineAlignment.Center);
		if (!string.IsNullOrWhiteSpace(end))
			GraphicsExtensions.DrawAlignedText(Graphics, textBrush, x0 - gap * 3, y1, end, XStringAlignment.Far, XLineAlignment.Center);

		double mm;
		if (GetShowYLabels())
		{
			// Height / (2 * vscale) is the y value at the top edge. With Height 100 and a largest
			// magnitude of 20, vscale is 2 and the labels read plus and minus 25 times the tick
			// scale.
			mm = vscale > 0 ? Height / (2 * vscale) : 0;
			mm *= GetTickScale();
			GraphicsExtensions.DrawAlignedText(Graphics, textBrush, x0 + gap, y0, mm.ToString(StringTable.Resolve(1922765301), Culture), XStringAlignment.Near, XLineAlignment.Center);
			GraphicsExtensions.DrawAlignedText(Graphics, textBrush, x0 + gap, y1, (-mm).ToString(StringTable.Resolve(1922765301), Culture), XStringAlignment.Near, XLineAlignment.Center);
		}
		// Unlike the x axis, these ticks include both ends, giving cnt + 1 marks from Top to Top +
		// Height.
		for (int i = 0; i <= cnt; i++)
		{
			var y = Top + Height * i / cnt;
			GraphicsExtensions.DrawStyledLine(Graphics, pen, x0 - gap, y, x0, y);
		}

		return this;
	}

	public ChartPainter DrawRowSeries(DataSeries<double>[] series)
	{
		// Keys set the horizontal range and values set the vertical scale; nothing is drawn here.
		IEnumerable<double>[] data = series.Select(s => s != null ? s.GetKeys() : null).ToArray();
		ScaleToSeries(data);
		data = series.Select(s => s != null ? s.GetValues() : null).ToArray();
		ScaleYToSeries(data);
		return this;
	}

	public ChartPainter ScaleToSeries(IEnumerable<double>[] series)
	{
		// Null or empty series yield MaxValue for the minimum and MinValue for the maximum, so
		// they drop out. If every series is empty, min stays MaxValue and SetRange keeps the old
		// scale. An empty array makes Enumerable.Min throw.
		var min = series.Min(s => s != null && s.Any() ? s.Min() : double.MaxValue);
		var max = series.Max(s => s != null && s.Any() ? s.Max() : double.MinValue);
		return SetRange(min, max);
	}

	public ChartPainter SetRange(double min, double max)
	{
		// The previous scale is kept when max is negative, when no data was found, or when the
		// range is under 1e-06, which avoids dividing by zero.
		if (max >= 0 && min < double.MaxValue && max - min > 1e-06)
		{
			hscale = Width / (max - min);
			vmin = min;
		}
		return this;
	}

	public ChartPainter ScaleYToSeries(IEnumerable<double>[] series)
	{
		var max = series.Max(s => s != null && s.Any() ? s.Max(v => Math.Abs(v)) : double.MinValue);
		return SetVerticalScale(max);
	}

	public ChartPainter SetVerticalScale(double max)
	{
		if (max > 1e-06)
			vscale = Height / (2.5 * max);
		return this;
	}

	public ChartPainter SetLeaderLength(double v) { decoLengh = v; return this; }

	public ChartPainter DrawSeries(DashedStroke pen, DataSeries<double> data, string t, double x, double y)
	{
		if (data != null && data.GetCount() != 0)
			DrawPolyline(pen, data.GetKeys(), data.GetValues(), t, x, y);
		return this;
	}

	public ChartPainter DrawPolyline(DashedStroke pen, IEnumerable<double> a, IEnumerable<double> v, string t, double x, double y)
	{
		if (a != null && a.Any() && v != null && v.Any())
		{
			// Zip stops at the shorter sequence, and the points only land correctly if the scales
			// were set beforehand.
			var points = a.Zip(v, (px, py) => new XVector(px, py))
				.Select(Convert)
				.ToArray();
			// A single point draws no line but still gets its label.
			if (points.Length > 1)
				Graphics.DrawLines(GraphicsExtensions.CreatePen(pen), points);
			if (!string.IsNullOrWhiteSpace(t))
				return DrawLeaderLabel(pen, t, x, y);
		}
		return this;
	}

	#endregion

	#region Coordinate Transformation Methods

	public ChartPainter DrawLeaderLabel(DashedStroke pen, string t, double x, double y)
	{
		GraphicsExtensions.DrawStyledLine(Graphics, pen, x, y, x + decoLengh, y);
		// The text starts a quarter of the leader length past the line's end.
		GraphicsExtensions.DrawAlignedText(Graphics, textBrush, x + decoLengh * 1.25, y, t, XStringAlignment.Near, XLineAlignment.Center);

		return this;
	}

	public double ToScreenX(double x)
	{
		var px = Left;
		var delta = hscale;
		var dx = x - vmin;
		var px1 = px + delta * dx;
		return px1;
	}

	public double ToScreenY(double y)
	{
		var py = Top + Height / 2;
		var delta = vscale;
		// Screen y grows downward, so positive values are subtracted to plot them above the centre
		// line.
		var py1 = py - delta * y;
		return py1;
	}

	#endregion

	private XPoint Convert(XVector v)
		=> new XPoint(ToScreenX(v.X), ToScreenY(v.Y));
}
