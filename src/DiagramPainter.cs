/*
 * Draws the pieces of a measurement diagram onto a PdfSharp XGraphics surface: angled axis lines,
 * dashed guide lines, scattered series dots, and small labelled pins, callouts and text boxes.
 * Nearly every member is static and takes the graphics object and a scale factor, so sizes from
 * ReportStyles are multiplied by scale at each call. Line-drawing methods return the end point or
 * offset they computed, so a caller can pass it on to a labelling method. Value labels are skipped
 * when the value is within tolerance, and numbers and resource text are formatted with the
 * supplied culture. DrawEndCallout draws the angle callout when the series allows it and falls
 * back to a "not estimated" text box otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using JetBrains.Annotations;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using Gallabex.Reports.Properties;

internal sealed partial class DiagramPainter
	: ChartBase
{
	private readonly XGraphics graphics_;

	public DiagramPainter(
		[NotNull] XGraphics graphics,
		[NotNull] CultureInfo cultureInfo )
		: base( cultureInfo )
	{
		graphics_ = graphics;
	}

	/// <summary>
	/// Builds the pin text by putting "mirrored" before the value when mirror is set, then hands it
	/// to renderRedDot.
	/// </summary>
	private static void renderRadiusPin(
		XGraphics graphics,
		double scale,
		XPoint point,
		bool mirror,
		[NotNull] string text )
	{
		var side = mirror ? ( "mirrored" + text ) : ( text + "" );
		renderRedDot( graphics, scale, point, mirror, side );
	}

	/// <summary>
	/// Same as renderRadiusPin except that "mirrored" is appended after the value instead of
	/// prepended.
	/// </summary>
	private static void renderEstimatedPin(
		XGraphics graphics,
		double scale,
		XPoint point,
		bool mirror,
		[NotNull] string text )
	{
		var side = text + ( mirror ? "mirrored" : "" );
		renderRedDot( graphics, scale, point, mirror, side );
	}

	/// <summary>
	/// Draws a rounded, transparent-filled outline centred on point and writes side centred inside
	/// it; the box is offset by half its width and height so point is the middle.
	/// </summary>
	private static void renderRedDot(
		XGraphics graphics,
		double scale,
		XPoint point,
		bool mirror,
		[NotNull] string side )
	{
		var w = ReportStyles.ScaleHeight * scale;
		var h = ReportStyles.ScaleWidth * scale;
		var c = ReportStyles.ShortLine * scale;
		var pen = ReportStyles.CreatePaleGrayPen( scale );
		var brush = ReportStyles.CreateTransparentBrush();
		graphics.DrawRoundedRectangle(
			pen,
			brush,
			point.X - 0.5 * w,
			point.Y - 0.5 * h,
			w,
			h,
			c,
			c );
		GraphicsExtensions.DrawAlignedText(
			graphics,
			ReportStyles.CreateTickStyle( scale ),
			point.X,
			point.Y,
			side,
			XStringAlignment.Center,
			XLineAlignment.Center );
	}

	/// <summary>
	/// Keeps the end on the given yEnd and shifts X by direction * sin(angle) times the vertical
	/// span. Example: start (100,200), yEnd 100, angle π/6 (sin 0.5), direction 1 gives end
	/// (150,100); direction -1 gives (50,100). The angle is in radians because Math.Sin is used.
	/// </summary>
	public static XPoint ComputeEndPoint(
		XPoint start,
		double yEnd,
		double angle,
		double direction )
	{
		var end = new XPoint(
			start.X + direction * Math.Sin( angle ) * Math.Abs( yEnd - start.Y ),
			yEnd );
		return end;
	}

	/// <summary>
	/// Draws from center to the point from ComputeEndPoint; the pen is chosen by whether the value
	/// is within tolerance, and the end point is returned for labelling.
	/// </summary>
	public static XPoint DrawLineSegment(
		XGraphics graphics,
		double scale,
		XPoint center,
		double yEnd,
		AngleTolerance value,
		double direction )
	{
		var end = ComputeEndPoint( center, yEnd, value.Value, direction );
		graphics.DrawLine(
			ReportStyles.CreateAxisPen( scale, value.IsWithinTolerance() ),
			center.X,
			center.Y,
			end.X,
			end.Y );
		return end;
	}

	public static void DrawDimensionLabel(
		XGraphics graphics,
		double size,
		XPoint center,
		XPoint point,
		AngleTolerance value,
		double direction,
		[NotNull] CultureInfo cultureInfo )
	{
		// Values within tolerance get no label at all, only the line drawn elsewhere.
		if ( value.IsWithinTolerance() )
		{
			return;
		}
		var text = NumberFormatting.FormatDouble( Math.Abs( value.Value ), cultureInfo );
		// Mirror is set when direction and value have opposite signs: direction -1 and value 0.2
		// give -0.2 < 0, so true; a zero value gives 0, so false.
		DrawDimensionLabel( graphics, size, center, point, direction * value.Value < 0, text );
	}

	private static void DrawDimensionLabel(
		XGraphics graphics,
		double size,
		XPoint center,
		XPoint point,
		bool mirror,
		[NotNull] string text )
	{
		// Places the pin one third of the way from point toward center, then moves it left.
		// Example: point (0,0), center (30,60) gives (10,20) before the shift of InnerHeight *
		// size.
		var pinPoint = point + ( center - point ) / 3d;
		pinPoint.X -= ReportStyles.InnerHeight * size;
		renderRadiusPin( graphics, size, pinPoint, mirror, text );
	}

	public static XVector DrawTangentLine(
		XGraphics graphics,
		double size,
		XPoint center,
		double radius,
		AngleTolerance value,
		double direction )
	{
		// Draws a line through center spanning half the radius horizontally and tilted by the
		// projection. Example: radius 40, angle π/6, direction 1 gives offset 20 and projection
		// 10, so the line runs from (cx-20, cy-10) to (cx+20, cy+10). The returned vector is that
		// half-span.
		var offset = 0.5 * radius;
		var projection = RadiusProjection( center, radius, value.Value, direction );
		graphics.DrawLine(
			ReportStyles.CreateAxisPen( size, value.IsWithinTolerance() ),
			center.X - offset,
			center.Y - projection,
			center.X + offset,
			center.Y + projection );
		return new XVector( offset, projection );
	}

	public static void DrawEndMarker(
		XGraphics graphics,
		double size,
		XPoint center,
		Orientation whichOne,
		AngleTolerance value,
		double direction,
		[NotNull] CultureInfo cultureInfo )
	{
		if ( value.IsWithinTolerance() )
		{
			return;
		}
		// Only the magnitude is shown; the sign is carried by the mirror flag.
		var text = NumberFormatting.FormatDouble( Math.Abs( value.Value ), cultureInfo );
		DrawEndMarker( graphics, size, center, whichOne, direction * value.Value < 0, text );
	}

	private static void DrawEndMarker(
		XGraphics graphics,
		double size,
		XPoint center,
		Orientation whichOne,
		bool mirror,
		[NotNull] string text )
	{
		// XPoint is a struct, so moving center here changes only this local copy, not the caller's
		// point.
		switch ( whichOne )
		{
			case Orientation.Start:
				center.X += ReportStyles.InnerHeight * size;
				center.Y += 0.5 * ReportStyles.ScaleWidth * size;
				break;
			case Orientation.End:
				center.X += 0.5 * ReportStyles.ScaleHeight * size;
				center.Y += ReportStyles.InnerWidth * size;
				break;
		}
		renderEstimatedPin(
			graphics,
			size,
			new XPoint( center.X, center.Y ),
			mirror,
			text );
	}

	/// <summary>
	/// Half the radius scaled by direction * sin(angle); used as the vertical half-extent of the
	/// tangent line.
	/// </summary>
	private static double RadiusProjection(
		XPoint center,
		double radius,
		double angle,
		double direction )
	{
		var half = 0.5 * radius;
		return direction * Math.Sin( angle ) * half;
	}

	public static void DrawSideLabel(
		XGraphics graphics,
		double scale,
		XPoint center,
		Side side,
		ToleranceValue value,
		double direction,
		[NotNull] CultureInfo cultureInfo )
	{
		if ( value.IsWithinTolerance() )
		{
			return;
		}
		// Formatted as a percentage with no decimals, unlike the midpoint labels which use one.
		var text = NumberFormatting.FormatPercent( Math.Abs( value.Value ), 0, cultureInfo );
		// Left-side pins move left by InnerHeight and right-side pins move right, both scaled; the
		// pin also drops by half the ScaleWidth.
		var offset = ( side == Side.Left ? -ReportStyles.InnerHeight : ReportStyles.InnerHeight ) * scale;
		renderRadiusPin(
			graphics,
			scale,
			new XPoint( center.X + offset, center.Y + 0.5 * ReportStyles.ScaleWidth * scale ),
			direction * value.Value < 0,
			text );
	}

	public static void DrawPivotDots(
		XGraphics graphics,
		double scale,
		XPoint center )
	{
		// The outer disc is drawn first and the smaller inner disc over it, so the result reads as
		// a ring; reversing the order would hide the inner fill.
		var outerRadius = 2.5 * scale;
		var innerRadius = 1.25 * scale;
		var innerBrush = new XSolidBrush( ReportStyles.WhiteFill );
		var outerBrush = new XSolidBrush( ReportStyles.SecondaryAxisColor );
		graphics.DrawEllipse(
			outerBrush,
			center.X - outerRadius,
			center.Y - outerRadius,
			2d * outerRadius,
			2d * outerRadius );
		graphics.DrawEllipse(
			innerBrush,
			center.X - innerRadius,
			center.Y - innerRadius,
			2d * innerRadius,
			2d * innerRadius );
	}

	public static XPoint DrawAxisPointer(
		XGraphics graphics,
		double scale,
		XPoint center,
		double length )
	{
		// Page Y grows downward, so subtracting length points the dashed line upward from center.
		var end = new XPoint( center.X, center.Y - length );
		// A short horizontal base line of HeadingSize width is drawn centred on center before the
		// dashed pointer.
		graphics.DrawLine(
			ReportStyles.CreateGridPen( scale ),
			center.X - 0.5 * ReportStyles.HeadingSize,
			center.Y,
			center.X + 0.5 * ReportStyles.HeadingSize,
			center.Y );
		graphics.DrawLine( ReportStyles.CreateDashedPen( scale ), center.X, center.Y, end.X, end.Y );
		var dot = ReportStyles.MinorOffset * scale;
		graphics.DrawEllipse(
			new XSolidBrush( ReportStyles.GridColor ),
			end.X - 0.5 * dot,
			end.Y - 0.5 * dot,
			dot,
			dot );
		return end;
	}

	public static XPoint DrawProjectedLine(
		XGraphics graphics,
		double scale,
		XPoint start,
		XPoint through,
		double height )
	{
		// Extends the line from start through through until it has moved height in Y, keeping the
		// slope. Example: start (0,0), through (10,20), height 50 gives end (25,50). through.Y
		// must differ from start.Y or the slope divides by zero.
		var end = new XPoint(
			start.X + height * ( through.X - start.X ) / ( through.Y - start.Y ),
			start.Y + height );
		graphics.DrawLine( ReportStyles.CreateDashedPen( scale ), start.X, start.Y, end.X, end.Y );
		var dot = ReportStyles.MinorOffset * scale;
		graphics.DrawEllipse(
			new XSolidBrush( ReportStyles.GridColor ),
			end.X - 0.5 * dot,
			end.Y - 0.5 * dot,
			dot,
			dot );
		return end;
	}

	public static void DrawMidpointLabel(
		XGraphics graphics,
		double scale,
		XPoint start,
		XPoint end,
		Side side,
		double value,
		[NotNull] CultureInfo cultureInfo )
	{
		// The label sits at the segment midpoint, pushed sideways by TickLength on the chosen
		// side.
		var text = NumberFormatting.FormatPercent( Math.Abs( value ), 1, cultureInfo );
		var center = start + 0.5 * ( end - start );
		var offset = ( side == Side.Left ? -ReportStyles.TickLength : ReportStyles.TickLength ) * scale;
		// Far alignment on the left and Near on the right make the text grow away from the line in
		// both cases.
		var alignment = side == Side.Left ? XStringAlignment.Far : XStringAlignment.Near;
		GraphicsExtensions.DrawAlignedText(
			graphics,
			ReportStyles.CreateTickStyle( scale ),
			center.X + offset,
			center.Y,
			text,
			alignment,
			XLineAlignment.Center );
	}

	public static void DrawDetailedLabel(
		XGraphics graphics,
		double scale,
		XPoint start,
		XPoint end,
		Side side,
		double value,
		double diagonalReal,
		[NotNull] CultureInfo cultureInfo )
	{
		var text = NumberFormatting.FormatPercent( Math.Abs( value ), 1, cultureInfo );
		// The resource string is a format pattern filled with the rounded diagonal; it may contain
		// several lines.
		var extraText = string.Format(
			Translate(
				() => Resources.ReportSideBendPercentOfHeight,
				cultureInfo ),
			NumberFormatting.FormatRoundedWhole( diagonalReal, cultureInfo ) );
		var center = start + 0.5 * ( end - start );
		var extraX = ( side == Side.Left ? -ReportStyles.TickLength : ReportStyles.TickLength ) * scale;
		var alignment = side == Side.Left ? XStringAlignment.Far : XStringAlignment.Near;
		GraphicsExtensions.DrawAlignedText(
			graphics,
			ReportStyles.CreateDefaultMarkerStyle( scale ),
			center.X + extraX,
			center.Y + ReportStyles.TickOffset * scale,
			text,
			alignment,
			XLineAlignment.Center );
		// Carriage returns are removed and the text split on line feeds, so CRLF and LF resources
		// both give one entry per line.
		extraText = extraText.Replace( "\r", "" );
		var lines = extraText.Split( '\n' );
		// Line spacing is 70% of the gap between BodySize and TickOffset; line i sits at BodySize
		// + i * heightFactor below the midpoint, all scaled.
		var heightFactor = ( ReportStyles.BodySize
			- ReportStyles.TickOffset ) * .7;
		for ( var i = 0; i < lines.Length; i++ )
		{
			GraphicsExtensions.DrawAlignedText(
				graphics,
				ReportStyles.CreateLightMarkerStyle( scale ),
				center.X + extraX,
				center.Y
				+ ( ReportStyles.BodySize
					+ i * heightFactor )
					* scale,
				lines[ i ],
				alignment,
				XLineAlignment.Center );
		}
	}

	/// <summary>
	/// Draws a dot for each series point and returns the box around them. Points are taken relative
	/// to the first one and multiplied by diagonalUnit; X is flipped unless isMirrored and Y is
	/// negated so positive values go up. The box starts at center, so it always contains center.
	/// Fewer than two points draw nothing and return an empty box at center.
	/// </summary>
	public static XRect MeasurePointBounds(
		XGraphics graphics,
		double scale,
		XPoint center,
		[NotNull] IPointSeriesSource page,
		double diagonalUnit,
		bool isMirrored )
	{
		IReadOnlyList<Point2D> piLines = page.GetSeries().GetValues();
		if ( piLines.Count < 2 )
		{
			return new XRect( center, center );
		}
		var firstKp = piLines.First();
		XPoint boundsMin = center, boundsMax = center;
		// The first point is skipped because its relative offset is zero and would land on center.
		// Example: first (1,1), point (3,2), unit 10, center (100,100), not mirrored: offset
		// (20,10), so x 80, y 90.
		foreach ( var pointInPolylineZero in piLines.Skip( 1 ) )
		{
			var pointInPolyline = ( pointInPolylineZero - firstKp ) * diagonalUnit;
			var x = isMirrored
				? center.X + pointInPolyline.X
				: center.X - pointInPolyline.X;
			var y = center.Y - pointInPolyline.Y;

			// bounds calculation
			if ( x < boundsMin.X )
			{
				boundsMin.X = x;
			}
			if ( x > boundsMax.X )
			{
				boundsMax.X = x;
			}
			if ( y < boundsMin.Y )
			{
				boundsMin.Y = y;
			}
			if ( y > boundsMax.Y )
			{
				boundsMax.Y = y;
			}
			// rendering
			graphics.DrawEllipse(
				ReportStyles.CreateBodyBrush( scale ),
				x - 0.5 * ReportStyles.ThinLine,
				y - 0.5 * ReportStyles.ThinLine,
				ReportStyles.ThinLine,
				ReportStyles.ThinLine );
		}
		return new XRect( boundsMin, boundsMax );
	}

	public static void DrawTextBox(
		XGraphics graphics,
		[NotNull] string text,
		double alignX,
		double alignY,
		double left,
		double top,
		double minWidth,
		double minHeight,
		double maxWidth,
		double maxHeight,
		double paddingX,
		double paddingY,
		double cornerRadius,
		[NotNull] XPen pen,
		[NotNull] XBrush brush,
		[NotNull] ColorLabelStyle style )
	{
		// Text is measured inside the largest box minus padding on both sides, so wrapping happens
		// at maxWidth - 2 * paddingX.
		var textWidth = maxWidth - 2 * paddingX;
		var textHeight = maxHeight - 2 * paddingY;
		var textArea = new XRect( 0, 0, textWidth, textHeight );
		XRect measured;
		bool fits;
		GraphicsExtensions.MeasureParagraph(
			graphics,
			style,
			textArea,
			text,
			XParagraphAlignment.Center,
			out measured,
			out fits );
		// The box is the measured text plus padding, raised to at least the minimum size.
		var width = measured.Width + 2 * paddingX;
		if ( width < minWidth )
		{
			width = minWidth;
		}
		var height = measured.Height + 2 * paddingY;
		if ( height < minHeight )
		{
			height = minHeight;
		}
		// rendering
		graphics.DrawRoundedRectangle(
			pen,
			brush,
			left - alignX * width,
			top - alignY * height,
			width,
			height,
			2 * cornerRadius,
			2 * cornerRadius );
		// The paragraph is centred in the box: the box centre is left - (alignX - 0.5) * width,
		// and half the text area width is subtracted. Example: alignX 1, width 80, left 200 gives
		// a box from 120 to 200 and a text centre at 160.
		GraphicsExtensions.DrawParagraph(
			graphics,
			style,
			new XRect(
				left - ( alignX - 0.5 ) * width - 0.5 * textArea.Width,
				top - ( alignY - 0.5 ) * height - 0.5 * measured.Height,
				textArea.Width,
				measured.Height ),
			text,
			XParagraphAlignment.Center );
	}

	/// <summary>
	/// Passes the resource property as an expression tree, not its evaluated value, to EnumHelper
	/// together with the culture.
	/// </summary>
	[NotNull]
	private static string Translate(
		[NotNull]
		Expression<Func<string>> expression,
		[NotNull]
		CultureInfo cultureInfo )
	{
		return EnumHelper.GetMemberDisplayName( expression, cultureInfo );
	}

	public static void DrawEndCallout(
		XGraphics graphics,
		double scale,
		XPoint center,
		XRect boundingRectangle,
		AnchorPosition pointType,
		[NotNull] IPointSeriesSource page,
		[NotNull] PostureAngleCalculator angles,
		bool isMirrored,
		[NotNull]
		CultureInfo cultureInfo,
		bool isNotOk )
	{
		// If the series supports an angle callout it is drawn and nothing else happens here.
		if ( RenderAngleCallout(
			graphics,
			scale,
			center,
			boundingRectangle,
			pointType,
			page,
			angles,
			isMirrored,
			cultureInfo ) )
		{
			return;
		}
		// The fallback text box appears only when isNotOk is set.
		if ( !isNotOk )
		{
			return;
		}
		double xOffset, cornerX, cornerY;
		// cornerX and cornerY are the box alignment: left positions use 1 so the box extends
		// leftward from the anchor, top positions use cornerY 1 so the box sits above center.Y,
		// and Right centres vertically with 0.5. When the bounding rectangle reaches past center
		// on that side, xOffset grows by the overhang so the box clears the drawn points.
		switch ( pointType )
		{
			case AnchorPosition.LeftTop:
				xOffset = -ReportStyles.InnerRadius + 0.5 * ReportStyles.CircleRadius;
				cornerX = 1;
				cornerY = 1;
				if ( boundingRectangle.Left < center.X )
				{
					xOffset -= center.X - boundingRectangle.Left;
				}
				break;
			case AnchorPosition.LeftBottom:
				xOffset = -ReportStyles.InnerRadius + 0.5 * ReportStyles.CircleRadius;
				cornerX = 1;
				cornerY = 0;
				if ( boundingRectangle.Left < center.X )
				{
					xOffset -= center.X - boundingRectangle.Left;
				}
				break;
			case AnchorPosition.RightTop:
				xOffset = ReportStyles.InnerRadius - 0.5 * ReportStyles.CircleRadius;
				cornerX = 0;
				cornerY = 1;
				if ( boundingRectangle.Right > center.X )
				{
					xOffset += boundingRectangle.Right - center.X;
				}
				break;
			case AnchorPosition.RightBottom:
				xOffset = ReportStyles.InnerRadius - 0.5 * ReportStyles.CircleRadius;
				cornerX = 0;
				cornerY = 0;
				if ( boundingRectangle.Right > center.X )
				{
					xOffset += boundingRectangle.Right - center.X;
				}
				break;
			case AnchorPosition.Right:
				xOffset = ReportStyles.InnerRadius - 0.5 * ReportStyles.CircleRadius;
				cornerX = 0;
				cornerY = 0.5;
				if ( boundingRectangle.Right > center.X )
				{
					xOffset += boundingRectangle.Right - center.X;
				}
				break;
			default:
				throw new ArgumentOutOfRangeException(
					string.Format(
						"DotPosition -> {0}",
						pointType ) );
		}
		DrawTextBox(
			graphics,
			Translate(
				() => Resources.ReportDotPathNotEstimated,
				cultureInfo ),
			cornerX,
			cornerY,
			center.X + xOffset,
			center.Y,
			ReportStyles.CircleRadius * scale,
			ReportStyles.Radius * scale,
			ReportStyles.CircleDiameter * scale,
			ReportStyles.Diameter * scale,
			ReportStyles.DotSize * scale,
			ReportStyles.DotSize * scale,
			ReportStyles.TinyLine * scale,
			ReportStyles.CreateThinPaleGrayPen( scale ),
			ReportStyles.CreateWhiteBrush(),
			ReportStyles.CreateSmallGridStyle( scale ) );
	}

	/// <summary>
	/// Returns false without drawing when there are fewer than two points or every point lies
	/// within 0.05 of the first, in the series' own units; the caller then decides whether to show
	/// the fallback box. Otherwise it draws a split box with two angle numbers and two direction
	/// arrows and returns true.
	/// </summary>
	private static bool RenderAngleCallout(
		XGraphics graphics,
		double scale,
		XPoint center,
		XRect boundingRectangle,
		AnchorPosition pointType,
		[NotNull] IPointSeriesSource page,
		[NotNull] PostureAngleCalculator angles,
		bool isMirrored,
		[NotNull]
		CultureInfo cultureInfo )
	{
		IReadOnlyList<Point2D> points = page.GetSeries().GetValues();
		if ( points.Count < 2 )
		{
			return false;
		}
		var first = points.First();
		var maxDistance = 0d;
		// The largest distance from the first point tells whether the series moves at all.
		foreach ( var point in points )
		{
			var offset = point - first;
			var distance = offset.Length();
			if ( distance > maxDistance )
			{
				maxDistance = distance;
			}
		}
		if ( maxDistance <= 0.05 )
		{
			return false;
		}
		var width = ReportStyles.CircleRadius * scale;
		var height = ReportStyles.Radius * scale;
		var spacing = ReportStyles.LetterSpacing * scale;
		var corner = ReportStyles.TinyLine * scale;
		var pen = ReportStyles.CreateLightPen( scale );
		var fill = ReportStyles.CreateWhiteFill();
		var markPen = ReportStyles.CreateBodyPen( scale );
		double xOffset, yOffset;
		// The offsets mirror those in DrawEndCallout, but the box is positioned by its centre, so
		// yOffset moves it by half its height instead of changing an alignment factor. Unlisted
		// enum values throw.
		switch ( pointType )
		{
			case AnchorPosition.LeftTop:
				xOffset = -ReportStyles.InnerRadius;
				yOffset = -0.5 * height;
				if ( boundingRectangle.Left < center.X )
				{
					xOffset -= center.X - boundingRectangle.Left;
				}
				break;
			case AnchorPosition.LeftBottom:
				xOffset = -ReportStyles.InnerRadius;
				yOffset = 0.5 * height;
				if ( boundingRectangle.Left < center.X )
				{
					xOffset -= center.X - boundingRectangle.Left;
				}
				break;
			case AnchorPosition.RightTop:
				xOffset = ReportStyles.InnerRadius;
				yOffset = -0.5 * height;
				if ( boundingRectangle.Right > center.X )
				{
					xOffset += boundingRectangle.Right - center.X;
				}
				break;
			case AnchorPosition.RightBottom:
				xOffset = ReportStyles.InnerRadius;
				yOffset = 0.5 * height;
				if ( boundingRectangle.Right > center.X )
				{
					xOffset += boundingRectangle.Right - center.X;
				}
				break;
			case AnchorPosition.Right:
				xOffset = ReportStyles.InnerRadius;
				yOffset = 0d;
				if ( boundingRectangle.Right > center.X )
				{
					xOffset += boundingRectangle.Right - center.X;
				}
				break;
			default:
				throw new ArgumentOutOfRangeException(
					string.Format(
						"DotPosition -> {0}",
						pointType ) );
		}
		var box = new XPoint( center.X + xOffset, center.Y + yOffset );
		graphics.DrawRoundedRectangle(
			pen,
			fill,
			box.X - 0.5 * width,
			box.Y - 0.5 * height,
			width,
			height,
			2 * corner,
			2 * corner );
		// A vertical divider splits the box into a left half for LeftAngle and a right half for
		// RightAngle.
		graphics.DrawLine( pen, box.X, box.Y - 0.5 * height, box.X, box.Y + 0.5 * height );
		graphics.DrawLine(
			markPen,
			box.X - 0.25 * height - 0.5 * spacing,
			box.Y,
			box.X - 0.25 * height + 0.5 * spacing,
			box.Y );
		graphics.DrawLine(
			markPen,
			box.X + 0.25 * height - 0.5 * spacing,
			box.Y,
			box.X + 0.25 * height + 0.5 * spacing,
			box.Y );
		// Numbers go in the lower quarter of each half and arrows in the upper quarter.
		DrawAngleText(
			graphics,
			scale,
			new XPoint( box.X - 0.25 * width, box.Y + 0.25 * height ),
			-angles.Value.LeftAngle,
			false,
			cultureInfo );
		DrawAngleText(
			graphics,
			scale,
			new XPoint( box.X + 0.25 * width, box.Y + 0.25 * height ),
			-angles.Value.RightAngle,
			true,
			cultureInfo );
		// Arrow angles are negated unless the diagram is mirrored, so the arrows turn with the
		// drawing's orientation.
		double sign = isMirrored ? 1 : -1;
		DrawArrow(
			graphics,
			scale,
			new XPoint( box.X - 0.25 * width, box.Y - 0.25 * height ),
			sign * angles.Value.LeftAngle,
			false );
		DrawArrow(
			graphics,
			scale,
			new XPoint( box.X + 0.25 * width, box.Y - 0.25 * height ),
			sign * angles.Value.RightAngle,
			true );
		return true;
	}

	private static void DrawAngleText(
		XGraphics graphics,
		double scale,
		XPoint point,
		double angle,
		bool isRight,
		[NotNull] CultureInfo cultureInfo )
	{
		// The left value has π subtracted before rounding and the right one does not; only the
		// rounded magnitude is printed.
		var text = NumberFormatting.FormatInt(
			Math.Abs( NumberFormatting.ToRoundedInt( isRight ? angle : angle - Math.PI ) ),
			cultureInfo );
		GraphicsExtensions.DrawAlignedText(
			graphics,
			ReportStyles.CreateFilledMarkerStyle( scale ),
			point.X,
			point.Y,
			text,
			XStringAlignment.Center,
			XLineAlignment.Center );
	}

	private static void DrawArrow(
		XGraphics graphics,
		double scale,
		XPoint point,
		double angle,
		bool isRight )
	{
		// The arrow is drawn along the local X axis, so the rotation is offset by a quarter turn
		// and converted to degrees for RotateTransform.
		var rotation = angle - Math.PI / 2;
		var color = isRight ? ReportStyles.AccentColor : ReportStyles.MarkerColor;
		var pen = new XPen( color, ReportStyles.ArrowWidth * scale );
		pen.LineCap = XLineCap.Round;
		var brush = new XSolidBrush( color );
		var length = ReportStyles.SmallSize * scale;
		var halfHead = 0.5 * ReportStyles.ArcRadius * scale;
		var headLength = ReportStyles.ArcOffset * scale;
		var shift = ReportStyles.ArcShift * scale;
		// Save and Restore bracket the translate and rotate steps so the transform does not carry
		// over into later drawing.
		graphics.Save();
		graphics.TranslateTransform( point.X, point.Y );
		graphics.RotateTransform( rotation * ( 180 / Math.PI ), XMatrixOrder.Prepend );
		// stroke
		graphics.DrawLine(
			pen,
			shift - 0.5 * length,
			0,
			shift + 0.5 * length,
			0 );
		// head
		var tip = new XPoint( shift + 0.5 * length, 0 );
		var head = new XGraphicsPath();
		head.AddPolygon(
			new[]
			{
				new XPoint( tip.X, tip.Y - halfHead ),
				new XPoint( tip.X + headLength, tip.Y ),
				new XPoint( tip.X, tip.Y + halfHead ),
			} );
		graphics.DrawPath(
			brush,
			head );
		graphics.Restore();
	}

	public enum Side
	{
		Left,
		Right,
	}

	public enum Orientation
	{
		Start,
		End,
	}

	/// <summary>
	/// The two callout switches handle all five positions and throw on any other value cast into
	/// this type.
	/// </summary>
	public enum AnchorPosition
	{
		LeftTop,
		LeftBottom,
		RightTop,
		RightBottom,
		Right,
	}
}
