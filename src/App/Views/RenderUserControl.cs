/*
 * Hosts a D3DImage as a WPF element and exposes it through ISharedSurface, along with its size in
 * device pixels, the hosting window handle and a debounced size-changed event. Each resize
 * restarts a timer, so subscribers are notified only after the size has stayed unchanged for
 * ResizeEventDelay.
 */
namespace App.Views
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Windows.Threading;
	using SharpDX;

	/// <summary>
	/// Render area
	/// </summary>
	public sealed class RenderUserControl : FrameworkElement, ISharedSurface
	{
		readonly D3DImage d3dImage;
		readonly DispatcherTimer resizeDelayTimer;
		EventHandler? renderSizeChanged;

		public RenderUserControl()
		{
			d3dImage = new();
			resizeDelayTimer = new(DispatcherPriority.Normal);
			resizeDelayTimer.Tick += OnResizeTimerElapsing;
			// Reads the property's value at construction, which is the one-second default; later
			// changes reach the timer through ResizeEventDelayPropertyChanged.
			resizeDelayTimer.Interval = ResizeEventDelay;
		}

		public static readonly DependencyProperty ResizeEventDelayProperty =
			DependencyProperty.Register(nameof(ResizeEventDelay), typeof(TimeSpan),
				typeof(RenderUserControl), new FrameworkPropertyMetadata(TimeSpan.FromSeconds(1.0), ResizeEventDelayPropertyChanged));

		static void ResizeEventDelayPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (obj is not RenderUserControl x)
				return;

			if (e.NewValue != DependencyProperty.UnsetValue)
				x.resizeDelayTimer.Interval = (TimeSpan)e.NewValue;
		}

		public TimeSpan ResizeEventDelay
		{
			get => (TimeSpan)GetValue(ResizeEventDelayProperty);
			set => SetValue(ResizeEventDelayProperty, value);
		}

		protected override void OnRender(DrawingContext x)
		{
			base.OnRender(x);

			if (d3dImage.IsFrontBufferAvailable)
			{
				x.DrawImage(d3dImage, new(new System.Windows.Point(), RenderSize));
			}
		}

		void OnResizeTimerElapsing(object? sender, EventArgs e)
		{
			resizeDelayTimer.Stop();
			renderSizeChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo e)
		{
			base.OnRenderSizeChanged(e);

			// Stop then Start restarts the countdown, so with a one-second delay, dragging an edge
			// for three seconds fires one event about a second after the last change.
			resizeDelayTimer.Stop();
			resizeDelayTimer.Start();
		}

		Size2 ISharedSurface.GetSize()
		{
			var source = PresentationSource.FromVisual(this);

			// Returns zero while the element is not connected to a presentation source.
			if (source is null)
				return Size2.Zero;

			// TransformToDevice scales DIPs to pixels, so at 150% scaling a 200 by 100 element
			// gives 300 by 150, with fractions truncated.
			var m = source.CompositionTarget.TransformToDevice;
			var pixelWidth = m.M11;
			var pixelHeight = m.M22;
			return new((int)(RenderSize.Width * pixelWidth), (int)(RenderSize.Height * pixelHeight));
		}

		void ISharedSurface.AddSizeChangedHandler(EventHandler handler) => renderSizeChanged += handler;

		void ISharedSurface.RemoveSizeChangedHandler(EventHandler handler) => renderSizeChanged -= handler;

		D3DImage ISharedSurface.GetD3DImage() => d3dImage;

		IntPtr ISharedSurface.GetBackBufferHandle()
		{
			var window = Window.GetWindow(this);

			if (window is null)
				return IntPtr.Zero;

			var interopHelper = new WindowInteropHelper(window);
			return interopHelper.Handle;
		}
	}
}
