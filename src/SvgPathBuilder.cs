/*
 * Converts a list of SVG path segments into figures on a PdfSharp XGraphicsPath supplied by the
 * caller. AppendSegments passes each segment to the typed Add methods in turn. The start and end
 * fields track the current figure's first and last points, so a close-path can draw the closing
 * edge.
 */
using System;
using PdfSharp.Drawing;
using Svg.Pathing;

internal sealed class SvgPathBuilder
{
	readonly XGraphicsPath GraphicsPath;
	XPoint? start;
	XPoint? end;
	public SvgPathBuilder(XGraphicsPath path) { GraphicsPath = path; }

	public void AppendSegments(SvgPathSegmentList value)
	{
		SvgPathSegment lastSegment = null;
		foreach(SvgPathSegment s in value)
		{
			lastSegment = s;
			// Each Add method returns false when its cast yields null, so the chain stops at the
			// first handler that matches the segment's type. A segment that no handler accepts
			// raises NotSupportedException naming its type.
			if(!AddMoveTo(lastSegment as SvgMoveToSegment)
			&& !AddClosePath(lastSegment as SvgClosePathSegment) 
			&& !AddCubicCurve(lastSegment as SvgCubicCurveSegment) 
			&& !AddQuadraticCurve(lastSegment as SvgQuadraticCurveSegment) 
			&& !AddArc(lastSegment as SvgArcSegment) 
			&& !AddLine(lastSegment as SvgLineSegment)) throw new NotSupportedException(StringTable.Resolve(1922793208) + lastSegment.GetType().Name + StringTable.Resolve(1922793081));
			// Once start is set it is kept, and only a move-to replaces it. End follows every
			// segment, including one that closes a figure. Both values persist across
			// AppendSegments calls.
			if(!start.HasValue) start = SvgPdfExtensions.ToXPoint(s.Start);
			end = SvgPdfExtensions.ToXPoint(s.End);
		}
	}
	public bool AddMoveTo(SvgMoveToSegment segment) {
		if(segment == null) return false;
		
		GraphicsPath.StartFigure();
		start = SvgPdfExtensions.ToXPoint(segment.Start);
		return true;
	}
	public bool AddClosePath(SvgClosePathSegment segment) {
		if(segment == null) return false;

		// The closing edge runs from the last end back to the figure's start. If either point is
		// unknown, the figure is closed without an added line.
		if(start.HasValue && end.HasValue) GraphicsPath.AddLine(end.Value, start.Value);
		GraphicsPath.CloseFigure();
		return true;
	}
	public bool AddCubicCurve(SvgCubicCurveSegment segment) {
		if(segment == null) return false;
		
		GraphicsPath.AddBezier(SvgPdfExtensions.ToXPoint(segment.Start), SvgPdfExtensions.ToXPoint(segment.FirstControlPoint), SvgPdfExtensions.ToXPoint(segment.SecondControlPoint), SvgPdfExtensions.ToXPoint(segment.End));
		return true;
	}
	public bool AddQuadraticCurve(SvgQuadraticCurveSegment segment) {
		// The quadratic becomes an equivalent cubic whose control points lie two thirds of the way
		// from each end toward the quadratic control point. For example, start (0,0), control
		// (3,3) and end (6,0) give (2,2) and (4,2).
		if(segment == null) return false;

        // http://fontforge.github.io/bezier.html
        // http://stackoverflow.com/questions/3162645/convert-a-quadratic-bezier-to-a-cubic-one
        GraphicsPath.AddBezier(
            SvgPdfExtensions.ToXPoint(segment.Start),
            new XPoint(
                segment.Start.X + (segment.ControlPoint.X - segment.Start.X) * 2f / 3f, 
                segment.Start.Y + (segment.ControlPoint.Y - segment.Start.Y) * 2f / 3f
            ),
            new XPoint(
                segment.ControlPoint.X + (segment.End.X - segment.ControlPoint.X) / 3f,
                segment.ControlPoint.Y + (segment.End.Y - segment.ControlPoint.Y) / 3f
            ),
            SvgPdfExtensions.ToXPoint(segment.End)
        );
		return true;
	}
	public bool AddArc(SvgArcSegment segment) {
		// The arc is passed in SVG endpoint form: both radii, the x-axis rotation, the large-arc
		// flag and the sweep direction.
		if(segment == null) return false;
		
        GraphicsPath.AddArc(
            SvgPdfExtensions.ToXPoint(segment.Start), 
            SvgPdfExtensions.ToXPoint(segment.End), 
            new XSize(segment.RadiusX, segment.RadiusY),
            segment.Angle,
            segment.Size == SvgArcSize.Large,
            SvgPdfExtensions.GetSweepDirection(segment.Sweep)
        );
		return true;
	}
	public bool AddLine(SvgLineSegment segment) {
		if(segment == null) return false;

		GraphicsPath.AddLine(SvgPdfExtensions.ToXPoint(segment.Start), SvgPdfExtensions.ToXPoint(segment.End));
		return true;
	}
}
