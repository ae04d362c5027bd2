/*
 * Holds one body's tracking state: a millisecond timestamp, a tracked flag, a floor plane and a
 * joint frame. Each is exposed through a plain get/set property with no checks or side effects.
 */
using System;

internal sealed class BodyTracker
{
    private Int32 timeStampMs;

    private Boolean isTracked;

    private FloorPlane refinedInstantFloorPlane;

    /// <summary>
    /// Starts as a new JointFrame, so BodyState has a value before any caller assigns one. The
    /// floor plane field has no initializer and keeps its default until set.
    /// </summary>
    private JointFrame bodyState = new JointFrame();

    public Int32 TimeStampMs
    {
        get
        {
            return this.timeStampMs;
        }

        set
        {
            this.timeStampMs = value;
        }
    }

    public Boolean IsTracked
    {
        get
        {
            return this.isTracked;
        }

        set
        {
            this.isTracked = value;
        }
    }

    public FloorPlane RefinedInstantFloorPlane
    {
        get
        {
            return this.refinedInstantFloorPlane;
        }

        set
        {
            this.refinedInstantFloorPlane = value;
        }
    }

    public JointFrame BodyState
    {
        get
        {
            return this.bodyState;
        }

        set
        {
            this.bodyState = value;
        }
    }
}
