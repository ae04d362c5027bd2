/*
 * Finds the frame within an initiation window where one tracking point's sample has the smallest
 * root-mean-square value, and returns it as an absolute frame number.
 */
using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

internal sealed class NearestTrackingPointMetric : TrackedExercise<int>
{
    private TrackingPointType _bodyOfInterest;
    private LazyValue<FrameRange> _initiationTime;

    public NearestTrackingPointMetric(string id, ExerciseId exerciseId, TrackingPointType trackingPointType, LazyValue<FrameRange> initiationTime)
        : base(id, exerciseId, new TrackingPointType[] { trackingPointType })
    {
        _bodyOfInterest = trackingPointType;
        _initiationTime = initiationTime;
    }

    /// <summary>
    /// Samples are indexed from StartFrame, and untracked samples are skipped; for example, with
    /// StartFrame 100 and the minimum at index 3, the result is 103. If no sample is tracked,
    /// StartFrame is returned.
    /// </summary>
    protected override int CreateValue()
    {
        FrameRange initationTime = _initiationTime.Value;
        // Samples are read for the exercise id and the single tracking point given to the
        // constructor.
        IReadOnlyList<TrackedValue> maxSurpasses = frameSink.GetWindowSamples(GetExerciseId(), _bodyOfInterest, initationTime.StartFrame, initationTime.EndFrame);

        int indexOfMinValue = -1;
        double minValue = double.MaxValue;
        for (int i = 0; i < maxSurpasses.Count; i++)
        {
            if (maxSurpasses[i].IsTracked() && maxSurpasses[i].Value.RootMeanSquare < minValue)
            {
                indexOfMinValue = i;
                minValue = maxSurpasses[i].Value.RootMeanSquare;
            }
        }

        if (indexOfMinValue == -1)
            return initationTime.StartFrame;

        return initationTime.StartFrame + indexOfMinValue;
    }
}
