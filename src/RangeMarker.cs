using System;

/// <summary>
/// A range marker item.
/// </summary>
internal sealed class RangeMarker : ObservableObject
{
	private readonly string title;
	private readonly int frameCount;
	private readonly int startFrame;
	private readonly int endFrame;

	/// <summary>
	/// Create RangeMarker instance.
	/// </summary>
	/// <param name="p">The frame range.</param>
	/// <param name="timeEval">The number of evaluated frames.</param>
	public RangeMarker(LazyValue<FrameRange> p, int timeEval)
		: base()
	{
		title = p.Title;
		startFrame = p.Value.StartFrame;
		endFrame = p.Value.EndFrame;

		// Avoid division by zero in proportion calculations. The smallest meaningful value is 2.
		frameCount = Math.Max(2, timeEval);
	}

	/// <summary>
	/// Gets the tool tip.
	/// </summary>
	public string ToolTip
	{
		get
		{
			// Shown 1-based: startFrame 9 and endFrame 20 display as 10 and 20.
			return string.Format(StringTable.Resolve(1922816949), title, startFrame + 1, endFrame);
		}
	}

	/// <summary>
	/// Gets the start percentage.
	/// </summary>
	public double StartProportion
	{
		get
		{
			// Frame index over last index: startFrame 25 with 101 frames gives 0.25.
			return (double)startFrame / (frameCount - 1);
		}
	}

	/// <summary>
	/// Gets the length percentage.
	/// </summary>
	public double LengthProportion
	{
		get
		{
			// Start 25, end 50, 101 frames: (50 - 25 - 1) / 100 = 0.24.
			return (double)(endFrame - startFrame - 1) / (frameCount - 1);
		}
	}
}
