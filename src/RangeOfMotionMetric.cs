using System;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

sealed class RangeOfMotionMetric : TrackedExercise<double>
{
    private const int EdgeFrames = 5;

    private TrackingPointType _trackingPoint;
    private FrameRange _capturedDataFilter;

    public RangeOfMotionMetric(string title, ExerciseId eid, TrackingPointType trackingPoint, FrameRange e) :
        base(title, eid, new TrackingPointType[] { trackingPoint })
    {
        _trackingPoint = trackingPoint;
        _capturedDataFilter = e;
    }

    protected override double CreateValue()
    {
        if (_capturedDataFilter.IsEmpty())
        {
            return 0d;
        }

        // Each edge spans EdgeFrames frames: for frames 10 to 40, the averages cover frames 10–14
        // and 35–39.
        int sideChartRenderingBeginFrame = _capturedDataFilter.StartFrame + EdgeFrames;
        int sideChartRenderingEndFrame = _capturedDataFilter.EndFrame - EdgeFrames;

        double maxValue;
        // A window shorter than twice EdgeFrames would have overlapping edges, so the whole
        // window's maximum is used instead.
        if (sideChartRenderingBeginFrame > sideChartRenderingEndFrame)
        {
            double? windowMax = frameSink.EnumerateWindowFrames(GetExerciseId(),
                    _trackingPoint, _capturedDataFilter.StartFrame, _capturedDataFilter.EndFrame).Select(v => (double?)v.X)
                .Max();
            // A window with no tracked frames yields 0, as an edge with none does.
            if (!windowMax.HasValue)
            {
                return 0;
            }
            maxValue = windowMax.Value;
        }
        else
        {
            double? s1Max = StatsExtensions.AverageOrNull(frameSink.EnumerateWindowFrames(GetExerciseId(),
                _trackingPoint, _capturedDataFilter.StartFrame, sideChartRenderingBeginFrame).Select(v => v.X));
            // An edge with no tracked frames yields 0.
            if (!s1Max.HasValue)
            {
                return 0;
            }
            double? s2Max = StatsExtensions.AverageOrNull(frameSink.EnumerateWindowFrames(GetExerciseId(), _trackingPoint,
                    sideChartRenderingEndFrame, _capturedDataFilter.EndFrame).Select(v => v.X));
            if (!s2Max.HasValue)
            {
                return 0;
            }

            maxValue = Math.Max(s1Max.Value, s2Max.Value);
        }


        // The range is the higher edge average minus the lowest tracked X in the whole window.
        return maxValue - frameSink.EnumerateWindowFrames(GetExerciseId(),
                _trackingPoint, _capturedDataFilter.StartFrame, _capturedDataFilter.EndFrame).Select(v => v.X)
            .Min();
    }
}
