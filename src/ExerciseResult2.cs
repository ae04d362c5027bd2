/*
 * Holds four values describing an exercise result, each read and written through a property backed
 * by a private field with no checks.
 */
using Gallabex.BaseDataTypes;

internal sealed class ExerciseResult2
{
    private double actualFps;
    private ExerciseMode mode;
    private int repeatCount;
    private ExerciseFailureReason[] failureReasons;

    public double ActualFps
    {
        get { return actualFps; }
        set { actualFps = value; }
    }

    public ExerciseMode Mode
    {
        get { return mode; }
        set { mode = value; }
    }

    public int RepeatCount
    {
        get { return repeatCount; }
        set { repeatCount = value; }
    }

    /// <summary>
    /// The array reference is stored and returned as is, so element changes made through it by any
    /// holder are seen by all.
    /// </summary>
    public ExerciseFailureReason[] FailureReasons
    {
        get { return failureReasons; }
        set { failureReasons = value; }
    }
}
