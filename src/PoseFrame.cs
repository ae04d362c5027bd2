/*
 * Mutable holder for one captured frame: its index, a timestamp in milliseconds and a nullable
 * position for each tracked point.
 */
using System.Windows.Threading;

internal sealed class PoseFrame
{
    private int frameIndex;
    private int timeStampMs;
    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    private JointPosition?[] pointsPositions = new JointPosition?[0];

    public int FrameIndex
    {
        get { return frameIndex; }
        set { frameIndex = value; }
    }

    public int TimeStampMs
    {
        get { return timeStampMs; }
        set { timeStampMs = value; }
    }

    public JointPosition?[] PointsPositions
    {
        get { return pointsPositions; }
        set { pointsPositions = value; }
    }
}
