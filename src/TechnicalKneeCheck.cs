using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// The knee's path relative to the technical ankle point of the same leg, frame by frame over the
/// exercise range, as (sideways, height) pairs keyed by seconds from the range start. Frames where
/// either point is not tracked are left out.
/// </summary>
public sealed class TechnicalKneeCheck : TrackedExercise<DataSeries<Point2D>>, IPointSeriesSource
{
    private readonly TrackingPointType knee;
    private readonly TrackingPointType ankle;
    private readonly LazyValue<FrameRange> range;

    public TechnicalKneeCheck(string name, ExerciseId exerciseId, TrackingPointType knee, TrackingPointType ankle, LazyValue<FrameRange> range)
        : base(name, exerciseId, new[] { knee, ankle })
    {
        this.knee = knee;
        this.ankle = ankle;
        this.range = range;
    }

    public LazyValue<DataSeries<Point2D>> GetLazySeries()
    {
        return this;
    }

    public DataSeries<Point2D> GetSeries()
    {
        return Value;
    }

    public FrameRange GetFrameRange()
    {
        return range.Value;
    }

    protected override DataSeries<Point2D> CreateValue()
    {
        FrameRange frames = range.Value;
        IReadOnlyList<TrackedValue> knees = frameSink.GetWindowSamples(GetExerciseId(), knee, frames.StartFrame, frames.EndFrame);
        IReadOnlyList<TrackedValue> ankles = frameSink.GetWindowSamples(GetExerciseId(), ankle, frames.StartFrame, frames.EndFrame);

        var times = new List<double>();
        var points = new List<Point2D>();
        for (int i = 0; i < knees.Count && i < ankles.Count; i++)
        {
            if (knees[i].IsTracked() && ankles[i].IsTracked())
            {
                times.Add(i / frames.FrameRate);
                points.Add(StressTransforms.SelectComponentPair(AxisChoice.X, knees[i].Value - ankles[i].Value));
            }
        }

        return new DataSeries<Point2D>(times, points);
    }
}
