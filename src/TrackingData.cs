/*
 * Holds tracking point names and pose frames as two arrays that start empty. The setters store
 * whatever they are given, so assigning null makes the getter return null.
 */
using System;

internal sealed class TrackingData
{
    private string[] m_TrackingPoints = Array.Empty<string>();

    private PoseFrame[] m_Frames = Array.Empty<PoseFrame>();

    public string[] TrackingPoints
    {
        get
        {
            return m_TrackingPoints;
        }
        set
        {
            m_TrackingPoints = value;
        }
    }

    public PoseFrame[] Frames
    {
        get
        {
            return m_Frames;
        }
        set
        {
            m_Frames = value;
        }
    }
}
