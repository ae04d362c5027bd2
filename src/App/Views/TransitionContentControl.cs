/*
 * Slides content in and out whenever it changes. On each change after the template is applied, it
 * renders the presenter as it currently stands into a bitmap brush and paints that onto a template
 * shape. The shape then slides out in TransitionDirection while the presenter slides in from the
 * opposite side. OnApplyTemplate must run first to find both named parts; until then, content
 * changes only raise the notification. The first change is not animated unless
 * AnimateInitialContent is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace App.Views;

[TemplatePart(Type = typeof(ContentPresenter), Name = "PART_MainContent")]
[TemplatePart(Type = typeof(Shape), Name = "PART_PaintArea")]
public sealed class TransitionContentControl : System.Windows.Controls.ContentControl
{
	/// <summary>
	/// Shows the frozen snapshot during a transition. It is made visible when a transition starts
	/// and hidden when the outgoing animation completes.
	/// </summary>
	private Shape paintArea;

	private ContentPresenter mainContent;

	public static readonly DependencyProperty TransitionDirectionProperty;

	public static readonly DependencyProperty AnimateInitialContentProperty;

	/// <summary>
	/// Stays true until the first OnContentChanged, which clears it whether or not that change was
	/// animated.
	/// </summary>
	private bool isInitialContent = true;

	/// <summary>
	/// Delegate chain replaced as a whole by the add and remove methods rather than being changed
	/// in place.
	/// </summary>
	private EventHandler contentChanged;

	public System.Windows.Controls.ExpandDirection TransitionDirection
	{
		get
		{
			return (System.Windows.Controls.ExpandDirection)GetValue(TransitionDirectionProperty);
		}
		set
		{
			SetValue(TransitionDirectionProperty, value);
		}
	}

	public bool AnimateInitialContent
	{
		get
		{
			return (bool)GetValue(AnimateInitialContentProperty);
		}
		set
		{
			SetValue(AnimateInitialContentProperty, value);
		}
	}

	public TransitionContentControl()
	{
	}

	static TransitionContentControl()
	{
		TransitionDirectionProperty = DependencyProperty.Register(StringTable.Resolve(1922779788), typeof(System.Windows.Controls.ExpandDirection), typeof(TransitionContentControl), new PropertyMetadata(System.Windows.Controls.ExpandDirection.Left));
		AnimateInitialContentProperty = DependencyProperty.Register(StringTable.Resolve(1922779890), typeof(bool), typeof(TransitionContentControl), new PropertyMetadata(false));
		// Makes the control look up its default style by its own type, so that style's template
		// has to supply both named parts.
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitionContentControl), new FrameworkPropertyMetadata(typeof(TransitionContentControl)));
	}

	public override void OnApplyTemplate()
	{
		paintArea = Template.FindName(StringTable.Resolve(1922779862), this) as Shape;
		mainContent = Template.FindName(StringTable.Resolve(1922779841), this) as ContentPresenter;
		// Copies the template settings only here, so changing ContentTemplate later is not passed
		// to the presenter until the template is applied again.
		mainContent.ContentTemplate = ContentTemplate;
		mainContent.ContentTemplateSelector = ContentTemplateSelector;
		base.OnApplyTemplate();
	}

	public void AddContentChangedHandler(EventHandler handler)
	{
		// Compare-and-swap loop: it builds the combined chain from a snapshot and stores it only
		// if the field still holds that snapshot. Otherwise it retries with the newer value, so
		// concurrent adds don't drop each other.
		EventHandler eventHandler = contentChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref contentChanged, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public void RemoveContentChangedHandler(EventHandler handler)
	{
		EventHandler eventHandler = contentChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			// Same loop for removal; removing a handler that is not in the chain returns it
			// unchanged.
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref contentChanged, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	protected override void OnContentChanged(object oldContent, object newContent)
	{
		// Requires both template parts; if either is missing, the content still changes, just
		// without a slide.
		if ((!isInitialContent || AnimateInitialContent) && paintArea != null && mainContent != null)
		{
			// Taken before base handling, capturing whatever the presenter renders at this moment.
			paintArea.Fill = CreateSnapshotBrush(mainContent);
			StartTransition();
		}
		isInitialContent = false;
		base.OnContentChanged(oldContent, newContent);
		ThreadPoolExtensions.RaiseEvent(contentChanged, this);
	}

	private void StartTransition()
	{
		// The first transform moves the incoming presenter and the second moves the outgoing
		// snapshot.
		TranslateTransform translateTransform = new TranslateTransform();
		TranslateTransform translateTransform2 = new TranslateTransform();
		paintArea.RenderTransform = translateTransform2;
		mainContent.RenderTransform = translateTransform;
		paintArea.Visibility = System.Windows.Visibility.Visible;
		// Example for Left with ActualWidth 300: the presenter moves from X 300 to 0 while the
		// snapshot moves from 0 to -300, so both travel leftward together. Right mirrors this, and
		// Up and Down use ActualHeight on Y. Only the snapshot's animation hides the shape when it
		// ends; both animations share the same duration.
		switch (TransitionDirection)
		{
		case System.Windows.Controls.ExpandDirection.Left:
			translateTransform.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(base.ActualWidth, 0.0));
			translateTransform2.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(0.0, 0.0 - base.ActualWidth, OnTransitionCompleted));
			break;
		case System.Windows.Controls.ExpandDirection.Right:
			translateTransform.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(0.0 - base.ActualWidth, 0.0));
			translateTransform2.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(0.0, base.ActualWidth, OnTransitionCompleted));
			break;
		case System.Windows.Controls.ExpandDirection.Up:
			translateTransform.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(base.ActualHeight, 0.0));
			translateTransform2.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(0.0, 0.0 - base.ActualHeight, OnTransitionCompleted));
			break;
		case System.Windows.Controls.ExpandDirection.Down:
			translateTransform.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(0.0 - base.ActualHeight, 0.0));
			translateTransform2.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(0.0, base.ActualHeight, OnTransitionCompleted));
			break;
		}
	}

	private AnimationTimeline CreateAnimation(double from, double to, EventHandler completed = null)
	{
		// With amplitude 0.2, the ease-out slightly overshoots the target before settling; each
		// slide lasts 0.75 seconds.
		BackEase easingFunction = new BackEase
		{
			Amplitude = 0.2,
			EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut
		};
		System.Windows.Duration duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.75));
		System.Windows.Media.Animation.DoubleAnimation doubleAnimation = new System.Windows.Media.Animation.DoubleAnimation(from, to, duration);
		doubleAnimation.EasingFunction = easingFunction;
		System.Windows.Media.Animation.DoubleAnimation doubleAnimation2 = doubleAnimation;
		// The handler has to be attached before Freeze, because a frozen timeline can't be
		// changed.
		if (completed != null)
		{
			doubleAnimation2.Completed += completed;
		}
		doubleAnimation2.Freeze();
		return doubleAnimation2;
	}

	private void OnTransitionCompleted(object sender, EventArgs e)
	{
		paintArea.Visibility = System.Windows.Visibility.Hidden;
	}

	private Brush CreateSnapshotBrush(Visual visual)
	{
		// The pixel size is the control's actual size truncated to whole numbers at 96 DPI, so one
		// unit maps to one pixel; for example, a width of 300.7 gives 300 pixels.
		RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)base.ActualWidth, (int)base.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
		renderTargetBitmap.Render(visual);
		renderTargetBitmap.Freeze();
		ImageBrush imageBrush = new ImageBrush(renderTargetBitmap);
		imageBrush.Freeze();
		return imageBrush;
	}
}
