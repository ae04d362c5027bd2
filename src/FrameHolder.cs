/*
 * Holds an array of body-tracker frames behind a plain get/set property, without copying or
 * validating it.
 */
using Gallabex.PostureAssessment;
using System.Collections.Concurrent;
using System.IO.Compression;

internal sealed class FrameHolder
{
    BodyTracker[] frames;

    public BodyTracker[] Frames
    {
        get
        {
            return this.frames;
        }
        set
        {
            frames = value;
        }
    }
}
