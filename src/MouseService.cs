/*
 * Tracks the pressed state of the three mouse buttons and a size-relative pointer position for one
 * WPF element, and turns its events into ButtonsStateChanged, PositionChanged and WheelScrolled.
 * The constructor subscribes the four handlers and Dispose removes the same four. A press captures
 * the mouse and the capture is released once no button is down, so moves and releases outside the
 * element still arrive.
 */
using System;
using System.Windows.Input;
using Gallabex.Visualization.Scene3D;
using IUIElement = System.Windows.UIElement;

public sealed class MouseService : IMouseService, IDisposable
{
	private readonly IUIElement _element;

	public MouseService(IUIElement element)
	{
		_element = element;
		 element.MouseDown += OnMouseDown;
		 element.MouseUp += OnMouseUp;
		 element.MouseMove += OnMouseMove;
		 element.MouseWheel += OnMouseWheel;
	}

	public void Dispose()
	{
		_element.MouseDown -= OnMouseDown;
		_element.MouseUp -= OnMouseUp;
		_element.MouseMove -= OnMouseMove;
		_element.MouseWheel -= OnMouseWheel;
	}

	public bool IsLeftButtonDown { get; private set; }

	public bool IsMiddleButtonDown { get; private set; }

	public bool IsRightButtonDown { get; private set; }

	public SharpDX.Vector2 Position { get; private set; }

	public event EventHandler ButtonsStateChanged;

	public event EventHandler PositionChanged;

	public event EventHandler<IndexEventArgs> WheelScrolled;

	private void OnMouseDown(object sender, MouseButtonEventArgs e)
	{
		if (!_element.IsMouseCaptured)
		{
			_element.CaptureMouse();
		}

		UpdateState(e);
	}

	private void OnMouseUp(object sender, MouseButtonEventArgs e)
	{
		// State is updated first so that the capture check below sees the buttons as they are
		// after this release.
		UpdateState(e);

		if (_element.IsMouseCaptured && !MouseServiceExtensions.IsAnyButtonDown(this))
		{
			_element.ReleaseMouseCapture();
		}
	}

	private void OnMouseMove(object sender, MouseEventArgs e)
	{
		var pos = e.GetPosition(_element);
		var size = _element.RenderSize;
		// Coordinates are fractions of the rendered size: x 200 in a 400-wide element gives 0.5. A
		// zero size gives 0, and while the mouse is captured the values can fall below 0 or above
		// 1.
		var x = size.Width > 0 ? (float)(pos.X / size.Width) : 0f;
		var y = size.Height > 0 ? (float)(pos.Y / size.Height) : 0f;

		Position = new SharpDX.Vector2(x, y);

		PositionChanged?.Invoke(this, EventArgs.Empty);
	}

	private void OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
	{
		WheelScrolled?.Invoke(this, new IndexEventArgs(e.Delta));
	}

	private void UpdateState(MouseEventArgs e)
	{
		IsLeftButtonDown = e.LeftButton == MouseButtonState.Pressed;
		IsRightButtonDown = e.RightButton == MouseButtonState.Pressed;
		IsMiddleButtonDown = e.MiddleButton == MouseButtonState.Pressed;

		ButtonsStateChanged?.Invoke(this, EventArgs.Empty);
	}
}
