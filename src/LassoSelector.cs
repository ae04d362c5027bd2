/*
 * Lets the user draw freehand lasso outlines over an ImageZoomViewer with mouse, stylus or touch,
 * and paints them into a DrawingGroup. The three input handlers share one LassoPath: on press they
 * turn the position into an image point, start a figure only inside the clip geometry, extend it
 * on move, and end it on release or lost capture. Each path change raises the path's Invalidated
 * event, which repaints the drawing group and then raises this selector's own Invalidated. Attach
 * must come before Detach, because Detach uses the viewer that Attach stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using App.Views;

internal sealed class LassoSelector
{
	/// <summary>
	/// All three input handlers share this path, so they draw into one geometry and compete for its
	/// ownership.
	/// </summary>
	private readonly LassoPath lassoPath;
	private readonly MouseLassoInput mouseInput;
	private readonly StylusLassoInput stylusInput;
	private readonly TouchLassoInput touchInput;

	/// <summary>
	/// The viewer and drawing group are set only between Attach and Detach; while drawingGroup is
	/// null, RefreshCanvas draws nothing.
	/// </summary>
	private ImageZoomViewer imageZoomViewer;
	private DrawingGroup drawingGroup;

	private Pen pen;

	private event EventHandler Invalidated;

	private bool isActive;

	public LassoSelector()
	{
		// The default pen is one unit wide and black, with round caps and joins; SetPen does not
		// repaint, so a new pen shows at the next refresh.
		SetPen(
			new Pen(Brushes.Black, 1)
			{
				StartLineCap = PenLineCap.Round,
				EndLineCap = PenLineCap.Round,
				LineJoin = PenLineJoin.Round
			});

		this.lassoPath = new LassoPath();
		// Subscribing here means any change made by any input handler repaints the canvas and is
		// passed on to outside handlers.
		this.lassoPath.AddInvalidatedHandler(LassoPathInvalidated);

		this.mouseInput = new MouseLassoInput(lassoPath);
		this.stylusInput = new StylusLassoInput(lassoPath);
		this.touchInput = new TouchLassoInput(lassoPath);
	}

	public Pen GetPen()
	{
		return pen;
	}

	public void SetPen(Pen value)
	{
		pen = value;
	}

	public bool IsEmpty()
	{
		return lassoPath.IsEmpty();
	}

	public void AddInvalidatedHandler(EventHandler handler)
	{
		Invalidated += handler;
	}

	public void RemoveInvalidatedHandler(EventHandler handler)
	{
		Invalidated -= handler;
	}

	public bool IsActive()
	{
		return isActive;
	}

	private void SetIsActive(bool value)
	{
		isActive = value;
	}

	/// <summary>
	/// The drawing group is stored before the optional Clear, so the Invalidated event raised by
	/// Clear already repaints into it. The explicit RefreshCanvas then draws the paths that were
	/// kept when clearPaths is false.
	/// </summary>
	public void Attach(ImageZoomViewer imageZoomViewer, DrawingGroup drawingGroup, bool clearPaths)
	{
		SetIsActive(true);

		this.imageZoomViewer = imageZoomViewer;
		this.drawingGroup = drawingGroup;
		imageZoomViewer.SetImageCursor(Cursors.Pen);

		if (clearPaths)
			lassoPath.Clear();

		RefreshCanvas();

		// Clip geometry is read once, at attach time; a null clip lets a figure start anywhere.
		mouseInput.Attach(imageZoomViewer, drawingGroup.ClipGeometry);
		stylusInput.Attach(imageZoomViewer, drawingGroup.ClipGeometry);

		// Touch is hooked only when the viewer has manipulation enabled, which is why Detach
		// checks IsAttached before unhooking touch.
		if (imageZoomViewer.IsManipulationEnabled)
			touchInput.Attach(imageZoomViewer, drawingGroup.ClipGeometry);
	}

	/// <summary>
	/// Input handlers are unhooked first so no event arrives during teardown. EndAllFigures then
	/// freezes any figure still open, and the repaint runs before drawingGroup is set to null so
	/// that the final state is drawn.
	/// </summary>
	public void Detach()
	{
		mouseInput.Detach();
		stylusInput.Detach();
		if (touchInput.IsAttached())
			touchInput.Detach();

		lassoPath.EndAllFigures();

		RefreshCanvas();

		imageZoomViewer.SetImageCursor(null);
		imageZoomViewer = null;
		drawingGroup = null;

		SetIsActive(false);
	}

	public void ClearPaths()
	{
		lassoPath.Clear();
	}

	/// <summary>
	/// The canvas is repainted before outside handlers are told, so they see the drawing group
	/// already updated.
	/// </summary>
	private void LassoPathInvalidated(object sender, EventArgs e)
	{
		RefreshCanvas();

		ThreadPoolExtensions.RaiseEvent(Invalidated, this);
	}

	private void RefreshCanvas()
	{
		if (drawingGroup == null)
			return;

		// DrawingGroup.Open replaces the group's existing content, so each refresh redraws the
		// whole geometry. The null brush means the outlines are stroked but not filled.
		using (DrawingContext context = drawingGroup.Open())
			context.DrawGeometry(null, GetPen(), lassoPath.GetGeometry());
	}

	#region MouseLassoInput

	/// <summary>
	/// Turns one left-button drag at a time into one figure; currentFigure is non-null only while a
	/// drag is in progress.
	/// </summary>
	private sealed class MouseLassoInput
	{
		private readonly LassoPath lassoPath;

		private ImageZoomViewer imageZoomViewer;
		private Geometry clipGeometry;

		private PathFigure currentFigure;

		public MouseLassoInput(LassoPath lassoPath)
		{
			this.lassoPath = lassoPath;
		}

		public bool IsAttached()
		{
			return imageZoomViewer != null;
		}

		public void Attach(ImageZoomViewer imageZoomViewer, Geometry clipGeometry)
		{
			this.imageZoomViewer = imageZoomViewer;
			this.clipGeometry = clipGeometry;

			imageZoomViewer.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
			imageZoomViewer.PreviewMouseLeftButtonUp += PreviewMouseLeftButtonUp;
			imageZoomViewer.PreviewMouseMove += PreviewMouseMove;
			imageZoomViewer.LostMouseCapture += LostMouseCapture;
		}

		public void Detach()
		{
			imageZoomViewer.PreviewMouseLeftButtonDown -= PreviewMouseLeftButtonDown;
			imageZoomViewer.PreviewMouseLeftButtonUp -= PreviewMouseLeftButtonUp;
			imageZoomViewer.PreviewMouseMove -= PreviewMouseMove;
			imageZoomViewer.LostMouseCapture -= LostMouseCapture;
			this.imageZoomViewer = null;
			ReleaseMouse();
		}

		private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Press passes true for both conversion flags, while move and release pass false.
			var point = GetPoint(e, true);
			if (clipGeometry == null || clipGeometry.FillContains(point))
			{
				// Any figure left over from an earlier press is ended before a new one starts.
				ReleaseMouse();
				currentFigure = lassoPath.BeginFigure(point, this);
				// BeginFigure returns null while another input owns the open figures; the press is
				// then left unhandled and the mouse is not captured.
				if (currentFigure == null)
					return;
				Mouse.OverrideCursor = Cursors.Pen;
				imageZoomViewer.CaptureMouse();
				e.Handled = true;
			}
		}

		private void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (currentFigure != null)
			{
				var point = GetPoint(e, false);
				// On release the final point is always added. ReleaseMouse clears currentFigure
				// first, so the LostMouseCapture raised by ReleaseMouseCapture finds nothing left
				// to end.
				lassoPath.ExtendFigure(currentFigure, point, false);
				ReleaseMouse();
				imageZoomViewer.ReleaseMouseCapture();
				e.Handled = true;
			}
		}

		private void PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (currentFigure != null)
			{
				var point = GetPoint(e, false);
				// Mouse moves pass false for the threshold, so every move adds a segment; stylus
				// and touch skip points that are 5 units or less from the last one.
				lassoPath.ExtendFigure(currentFigure, point, false);
				e.Handled = true;
			}
		}

		private void LostMouseCapture(object sender, MouseEventArgs e)
		{
			// Losing capture ends the figure without adding a final point.
			ReleaseMouse();
		}

		private void ReleaseMouse()
		{
			if (currentFigure != null)
			{
				lassoPath.EndFigure(currentFigure);
				Mouse.OverrideCursor = null;
				currentFigure = null;
			}
		}

		private Point GetPoint(MouseEventArgs e, bool gentle)
		{
			return this.imageZoomViewer.ConvertToImagePoint(e.GetPosition(this.imageZoomViewer), gentle, gentle);
		}
	}

	#endregion

	#region StylusLassoInput

	/// <summary>
	/// Works the same way as the mouse handler, but moves are thinned with the 5-unit threshold and
	/// no cursor override is set on press.
	/// </summary>
	private sealed class StylusLassoInput
	{
		private readonly LassoPath lassoPath;

		private ImageZoomViewer imageZoomViewer;
		private Geometry clipGeometry;

		private PathFigure currentFigure;

		public StylusLassoInput(LassoPath lassoPath)
		{
			this.lassoPath = lassoPath;
		}

		public bool IsAttached()
		{
			return imageZoomViewer != null;
		}

		public void Attach(ImageZoomViewer imageZoomViewer, Geometry clipGeometry)
		{
			this.imageZoomViewer = imageZoomViewer;
			this.clipGeometry = clipGeometry;

			imageZoomViewer.PreviewStylusDown += PreviewStylusDown;
			imageZoomViewer.PreviewStylusUp += PreviewStylusUp;
			imageZoomViewer.PreviewStylusMove += PreviewStylusMove;
			imageZoomViewer.LostStylusCapture += LostStylusCapture;
		}

		public void Detach()
		{
			imageZoomViewer.PreviewStylusDown -= PreviewStylusDown;
			imageZoomViewer.PreviewStylusUp -= PreviewStylusUp;
			imageZoomViewer.PreviewStylusMove -= PreviewStylusMove;
			imageZoomViewer.LostStylusCapture -= LostStylusCapture;
			this.imageZoomViewer = null;
			ReleaseStylus();
		}

		private void PreviewStylusDown(object sender, StylusDownEventArgs e)
		{
			var point = GetPoint(e, true);
			if (clipGeometry == null || clipGeometry.FillContains(point))
			{
				ReleaseStylus();
				currentFigure = lassoPath.BeginFigure(point, this);
				if (currentFigure == null)
					return;
				imageZoomViewer.CaptureStylus();
				e.Handled = true;
			}
		}

		private void PreviewStylusUp(object sender, StylusEventArgs e)
		{
			if (currentFigure != null)
			{
				var point = GetPoint(e, false);
				lassoPath.ExtendFigure(currentFigure, point, false);
				ReleaseStylus();
				imageZoomViewer.ReleaseStylusCapture();
				e.Handled = true;
			}
		}

		private void PreviewStylusMove(object sender, StylusEventArgs e)
		{
			if (currentFigure != null)
			{
				var point = GetPoint(e, false);
				lassoPath.ExtendFigure(currentFigure, point, true);
				e.Handled = true;
			}
		}

		private void LostStylusCapture(object sender, StylusEventArgs e)
		{
			ReleaseStylus();
		}

		private void ReleaseStylus()
		{
			if (currentFigure != null)
			{
				lassoPath.EndFigure(currentFigure);
				Mouse.OverrideCursor = null;
				currentFigure = null;
			}
		}

		private Point GetPoint(StylusEventArgs e, bool fluid)
		{
			return this.imageZoomViewer.ConvertToImagePoint(e.GetPosition(this.imageZoomViewer), fluid, fluid);
		}
	}

	#endregion

	#region LassoPath

	private sealed class LassoPath
	{
		/// <summary>
		/// Becomes false when the first figure starts and becomes true again only through Clear;
		/// ending figures does not reset it.
		/// </summary>
		private bool isEmpty;
		/// <summary>
		/// The input handler that owns the open figures; it goes back to null when the last open
		/// figure ends.
		/// </summary>
		private object owner;

		private event EventHandler Invalidated;

		private readonly PathGeometry geometry = new PathGeometry();
		/// <summary>
		/// Figures still being drawn and not yet frozen.
		/// </summary>
		private readonly List<PathFigure> activeFigures = new List<PathFigure>();

		public LassoPath()
		{
			SetIsEmpty(true);
		}

		public Geometry GetGeometry()
		{
			return geometry;
		}

		public bool IsEmpty()
		{
			return isEmpty;
		}

		private void SetIsEmpty(bool value)
		{
			isEmpty = value;
		}

		public void AddInvalidatedHandler(EventHandler handler)
		{
			Invalidated += handler;
		}

		public void RemoveInvalidatedHandler(EventHandler handler)
		{
			Invalidated -= handler;
		}

		public void Clear()
		{
			geometry.Clear();
			SetIsEmpty(true);
			activeFigures.Clear();
			OnInvalidated();
		}

		/// <summary>
		/// Open figures from a different owner block new figures, so mouse and touch cannot draw at
		/// once, but several touch points can. Example: finger 1 is drawing and finger 2 goes down,
		/// which is the same owner, so it is allowed; a mouse press at that moment gets null.
		/// </summary>
		public PathFigure BeginFigure(Point startPoint, object figureOwner)
		{
			if (ArrayUtil.IsNotEmpty(activeFigures) && figureOwner != owner)
				return null;

			var figure = new PathFigure { StartPoint = startPoint };
			geometry.Figures.Add(figure);
			SetIsEmpty(false);
			activeFigures.Add(figure);
			owner = figureOwner;
			OnInvalidated();
			return figure;
		}

		public bool ExtendFigure(PathFigure figure, Point point, bool gentle)
		{
			// Gentle mode compares against the last segment's point, or the start point if there
			// is no segment yet. Example: last point (10,10) and new point (13,14) give a length
			// of exactly 5, which is skipped and returns false; (13,15) gives about 5.83 and is
			// added. The cast holds because this class adds only LineSegments.
			if (gentle)
			{
				Point lastPoint = figure.Segments.Any() ? ((LineSegment)figure.Segments.Last()).Point : figure.StartPoint;
				Vector offset = point - lastPoint;
				if (!(offset.Length > 5))
					return false;
			}

			figure.Segments.Add(new LineSegment { Point = point });
			OnInvalidated();
			return true;
		}

		public void EndFigure(PathFigure figure)
		{
			// Freezing makes the figure read-only, so WPF throws if it is changed later; for this
			// reason each handler drops its reference after ending. No Invalidated event is raised
			// here.
			figure.Freeze();
			activeFigures.Remove(figure);
			if (!ArrayUtil.IsNotEmpty(activeFigures))
				owner = null;
		}

		public void EndAllFigures()
		{
			// The loop always takes index 0 because EndFigure removes that item from the list;
			// enumerating the list while removing would throw.
			while (activeFigures.Count > 0)
				EndFigure(activeFigures[0]);
		}

		[Pure]
		public bool ContainsFigure(PathFigure figure)
		{
			return activeFigures.Contains(figure);
		}

		private void OnInvalidated()
		{
			ThreadPoolExtensions.RaiseEvent(Invalidated, this);
		}
	}

	#endregion

	#region TouchLassoInput

	/// <summary>
	/// Tracks one figure for each touch device id, so several fingers can draw at the same time
	/// under a single owner.
	/// </summary>
	private sealed class TouchLassoInput
	{
		private readonly LassoPath lassoPath;

		private ImageZoomViewer imageZoomViewer;
		private Geometry clipGeometry;

		private readonly Dictionary<int, PathFigure> activepPathFiguresByTouchId = new Dictionary<int, PathFigure>();

		public TouchLassoInput(LassoPath lassoPath)
		{
			this.lassoPath = lassoPath;
		}

		public bool IsAttached()
		{
			return imageZoomViewer != null;
		}

		public void Attach(ImageZoomViewer imageZoomViewer, Geometry clipGeometry)
		{
			this.imageZoomViewer = imageZoomViewer;
			this.clipGeometry = clipGeometry;

			imageZoomViewer.PreviewTouchDown += PreviewTouchDown;
			imageZoomViewer.PreviewTouchUp += PreviewTouchUp;
			imageZoomViewer.PreviewTouchMove += PreviewTouchMove;
			imageZoomViewer.LostTouchCapture += LostTouchCapture;
		}

		public void Detach()
		{
			PathFigure pathFigure;

			imageZoomViewer.PreviewTouchDown -= PreviewTouchDown;
			imageZoomViewer.PreviewTouchUp -= PreviewTouchUp;
			imageZoomViewer.PreviewTouchMove -= PreviewTouchMove;
			imageZoomViewer.LostTouchCapture -= LostTouchCapture;
			this.imageZoomViewer = null;

			// Every open touch figure is ended first, and the dictionary is cleared afterwards,
			// because removing entries during the foreach would throw.
			foreach (var item in activepPathFiguresByTouchId.Values)
			{
				pathFigure = item;
				lassoPath.EndFigure(pathFigure);
			}
			activepPathFiguresByTouchId.Clear();
		}

		private void PreviewTouchDown(object sender, TouchEventArgs e)
		{
			var point = GetPoint(e, true);
			if (clipGeometry == null || clipGeometry.FillContains(point))
			{
				// Ending any figure still stored for this id stops the Add below from throwing on
				// a duplicate key.
				ReleaseOutline(e.TouchDevice.Id);
				PathFigure pathFigure = lassoPath.BeginFigure(point, this);
				if (pathFigure == null)
					return;
				activepPathFiguresByTouchId.Add(e.TouchDevice.Id, pathFigure);
				imageZoomViewer.CaptureTouch(e.TouchDevice);
				e.Handled = true;
			}
		}

		private void PreviewTouchUp(object sender, TouchEventArgs e)
		{
			PathFigure pathFigure;
			if (activepPathFiguresByTouchId.TryGetValue(e.TouchDevice.Id, out pathFigure))
			{
				var point = GetPoint(e, false);
				lassoPath.ExtendFigure(pathFigure, point, false);
				ReleaseOutline(e.TouchDevice.Id);
				imageZoomViewer.ReleaseTouchCapture(e.TouchDevice);
				e.Handled = true;
			}
		}

		private void PreviewTouchMove(object sender, TouchEventArgs e)
		{
			PathFigure pathFigure;
			if (activepPathFiguresByTouchId.TryGetValue(e.TouchDevice.Id, out pathFigure))
			{
				var point = GetPoint(e, false);
				// Touch moves use the 5-unit threshold, like stylus moves.
				lassoPath.ExtendFigure(pathFigure, point, true);
				e.Handled = true;
			}
		}

		private void LostTouchCapture(object sender, TouchEventArgs e)
		{
			// A lost touch capture ends only that device's figure; the other fingers keep drawing.
			ReleaseOutline(e.TouchDevice.Id);
		}

		private void ReleaseOutline(int id)
		{
			PathFigure pathFigure;
			if (activepPathFiguresByTouchId.TryGetValue(id, out pathFigure))
			{
				lassoPath.EndFigure(pathFigure);
				activepPathFiguresByTouchId.Remove(id);
			}
		}

		private Point GetPoint(TouchEventArgs e, bool gentle)
		{
			return this.imageZoomViewer.ConvertToImagePoint(e.GetTouchPoint(this.imageZoomViewer).Position, gentle, gentle);
		}
	}

	#endregion
}
