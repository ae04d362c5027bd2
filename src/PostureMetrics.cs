/*
 * Builds handler tables keyed by MetricKey that compute a number, a Vector32 or a Point2D from a
 * metric source and a result's Payload, and assigns them to HandlerRegistry<T>.Handlers for each
 * type. Each call to Initialize builds new tables and replaces the previous ones. Each handler
 * casts the source to the concrete type its key expects, so a source of another type fails the
 * cast. Most metrics reduce groups of tracking points to centroids and compare them, while the two
 * tracked metrics average a per-frame measure over paired series through AverageWithTolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.PostureAssessment.TrackingPoints;

internal static class PostureMetrics
{
    public static void Initialize()
    {
        RegisterScalarHandlers();
        RegisterVectorHandlers();
    }

    static void RegisterScalarHandlers()
    {
        // Dictionary.Add throws ArgumentException on a repeated key, so a duplicate MetricKey
        // makes Initialize fail.
        var handlers = new Dictionary<MetricKey, HandlerRegistry<double>.Factory2>();
        // This handler also casts the result to DerivedResult, because it needs the owner's frame
        // range.
        handlers.Add(MetricKey.LowestPoint, (source, result) => ComputeLowestPoint((TrackingPointSource)source, (DerivedResult)result));
        handlers.Add(MetricKey.AverageOffset, (source, result) => ComputeAverageOffset((SingleTrackingPointSource)source, result));
        handlers.Add(MetricKey.PointDifference, (source, result) => ComputePointDifference((TrackingPointSelector2)source, result));
        handlers.Add(MetricKey.Angle, (source, result) => ComputeAngle((AngleRule)source, result));
        handlers.Add(MetricKey.AngleChange, (source, result) => ComputeAngleChange((TrackingPointRange)source, result));
        handlers.Add(MetricKey.PathLength, (source, result) => ComputePathLength((TrackingPointSelector)source, result));
        handlers.Add(MetricKey.TrackedAngle, (source, result) => ComputeTrackedAngle((PoseThresholds)source, result));
        handlers.Add(MetricKey.TrackedDistance, (source, result) => ComputeTrackedDistance((SmoothingParameters)source, result));
        HandlerRegistry<double>.Handlers = handlers;
    }

    static double ComputeAverageOffset(SingleTrackingPointSource source, ResultBase result)
    {
        // An empty point set makes Average throw InvalidOperationException.
        return source.GetExercisePoints(result.Payload)
            .Select(point => StressTransforms.AbsoluteComponent(source.Filter, ref point))
            .Average();
    }

    static double ComputeLowestPoint(TrackingPointSource source, DerivedResult result)
    {
        IEnumerable<Vector32> samples = source.GetPointSamples(result.Payload, result.Owner.StartFrame, result.Owner.EndFrame);
        // Takes the smallest Y among samples between the owner's StartFrame and EndFrame; Min
        // throws on an empty sequence.
        return samples.Select(point => point.Y).Min();
    }

    static double ComputePointDifference(TrackingPointSelector2 selector, ResultBase result)
    {
        Vector32 start = StatsExtensions.Centroid(selector.GetTrackingPoints(result.Payload, selector.StartPoint));
        Vector32 end = StatsExtensions.Centroid(selector.GetTrackingPoints(result.Payload, selector.EndPoint));
        // Both filters are applied to each centroid, and FirstNonZeroComponent then reduces each
        // filtered centroid to a single value.
        Vector32 filteredStart = StressTransforms.ZeroComponent(selector.FirstFilter, StressTransforms.ZeroComponent(selector.SecondFilter, ref start));
        Vector32 filteredEnd = StressTransforms.ZeroComponent(selector.FirstFilter, StressTransforms.ZeroComponent(selector.SecondFilter, ref end));
        double difference = FirstNonZeroComponent(filteredStart) - FirstNonZeroComponent(filteredEnd);
        // The difference is start minus end, and IsSmoothed flips its sign.
        return selector.IsSmoothed ? -difference : difference;
    }

    static double ComputePathLength(TrackingPointSelector selector, ResultBase result)
    {
        double length = 0d;
        // Sums the segments between consecutive tracking points; with a single point the loop does
        // not run and the length is 0.
        TrackingPointType previous = selector.TrackingPoints[0];
        for (int i = 1; i < selector.TrackingPoints.Count; i++)
        {
            TrackingPointType current = selector.TrackingPoints[i];
            length += ComputeSegmentLength(selector, result.Payload, previous, current);
            previous = current;
        }
        return length;
    }

    static double ComputeSegmentLength(ExerciseTrackingBase source, ExerciseDataCache data, TrackingPointType first, TrackingPointType second)
    {
        Vector32 start = StatsExtensions.Centroid(source.GetTrackingPoints(data, first));
        Vector32 end = StatsExtensions.Centroid(source.GetTrackingPoints(data, second));
        // Each segment counts its vector length minus the absolute vertical (Y) change between the
        // two centroids.
        return (end - start).Length() - Math.Abs(end.Y - start.Y);
    }

    static double ComputeAngle(AngleRule rule, ResultBase result)
    {
        IReadOnlyList<Vector32> firstPoints = rule.GetTrackingPoints(result.Payload, rule.FirstPoint);
        IReadOnlyList<Vector32> secondPoints = rule.GetTrackingPoints(result.Payload, rule.SecondPoint);
        // If either group is empty, the method returns 0 instead of taking a centroid.
        if (firstPoints.Any() && secondPoints.Any())
        {
            // The direction runs from the first group's centroid to the second's; IsInverted flips
            // the sign.
            double angle = StressTransforms.ComputeShearComponent(rule.FirstAxis, rule.SecondAxis, StatsExtensions.Centroid(secondPoints) - StatsExtensions.Centroid(firstPoints));
            return rule.IsInverted ? -angle : angle;
        }
        return 0d;
    }

    static double ComputeAngleChange(TrackingPointRange range, ResultBase result)
    {
        Vector32 start = StatsExtensions.Centroid(range.GetTrackingPoints(result.Payload, range.FirstPoint));
        Vector32 end = StatsExtensions.Centroid(range.GetTrackingPoints(result.Payload, range.SecondPoint));
        double firstAngle = StressTransforms.ComputeShearComponent(range.FirstAxis, range.SecondAxis, end - start);
        Vector32 rangeStart = StatsExtensions.Centroid(range.GetTrackingPoints(result.Payload, range.Start));
        Vector32 rangeEnd = StatsExtensions.Centroid(range.GetTrackingPoints(result.Payload, range.End));
        double secondAngle = StressTransforms.ComputeShearComponent(range.FirstAxis, range.SecondAxis, rangeEnd - rangeStart);
        // The Start→End angle is subtracted from the FirstPoint→SecondPoint angle, both measured
        // on the same two axes. Unlike ComputeAngle, empty groups are not checked here.
        double change = firstAngle - secondAngle;
        return range.IsInverted ? -change : change;
    }

    /// <summary>
    /// Returns X if it is non-zero, otherwise Y if it is non-zero, otherwise Z; e.g. (0, −2, 5)
    /// gives −2 and (0, 0, 0) gives 0.
    /// </summary>
    static double FirstNonZeroComponent(Vector32 vector)
    {
        if (vector.X != 0d)
        {
            return vector.X;
        }
        if (vector.Y != 0d)
        {
            return vector.Y;
        }
        return vector.Z;
    }

    static void RegisterVectorHandlers()
    {
        // Vector32 and Point2D metrics each get their own registry, one per result type.
        var vectorHandlers = new Dictionary<MetricKey, HandlerRegistry<Vector32>.Factory2>();
        vectorHandlers.Add(MetricKey.Position, (source, result) => ComputePosition((SingleTrackingPointSource)source, result));
        HandlerRegistry<Vector32>.Handlers = vectorHandlers;

        var pointHandlers = new Dictionary<MetricKey, HandlerRegistry<Point2D>.Factory2>();
        pointHandlers.Add(MetricKey.PlanePosition, (source, result) => ComputePlanePosition((SingleTrackingPointSource)source, result));
        HandlerRegistry<Point2D>.Handlers = pointHandlers;
    }

    static Vector32 ComputePosition(SingleTrackingPointSource source, ResultBase result)
    {
        return StressTransforms.ZeroComponent(source.Filter, StatsExtensions.Centroid(source.GetExercisePoints(result.Payload)));
    }

    static Point2D ComputePlanePosition(SingleTrackingPointSource source, ResultBase result)
    {
        return StressTransforms.SelectComponentPair(source.Filter, StatsExtensions.Centroid(source.GetExercisePoints(result.Payload)));
    }

    static double ComputeTrackedDistance(SmoothingParameters parameters, ResultBase result)
    {
        IReadOnlyList<TrackedValue> first = parameters.GetFirstAngles(result.Payload);
        IReadOnlyList<TrackedValue> second = parameters.GetSecondAngles(result.Payload);
        // Damping is passed as the missing-ratio limit and Smoothing as the tracked-ratio
        // threshold. The metric is the length between the component pairs that Options selects.
        return AverageWithTolerance(first, second, parameters.Damping, parameters.Smoothing,
            (a, b) => (StressTransforms.SelectComponentPair(parameters.Options, a) - StressTransforms.SelectComponentPair(parameters.Options, b)).Length());
    }

    static double ComputeTrackedAngle(PoseThresholds thresholds, ResultBase result)
    {
        IReadOnlyList<TrackedValue> first = thresholds.GetFirstAngles(result.Payload);
        IReadOnlyList<TrackedValue> second = thresholds.GetSecondAngles(result.Payload);
        // thresholdHigh limits the missing ratio and thresholdLow is the tracked-ratio threshold;
        // the angle is measured from a to b.
        return AverageWithTolerance(first, second, thresholds.thresholdHigh, thresholds.thresholdLow, (a, b) =>
        {
            double angle = StressTransforms.ComputeShearComponent(thresholds.FirstAxis, thresholds.SecondAxis, b - a);
            return thresholds.IsInverted ? -angle : angle;
        });
    }

    /// <summary>
    /// Returns NaN for empty series, series of unequal length or too many missing frames. Otherwise
    /// it averages the metric over fully tracked frames, adding inferred frames when too few are
    /// tracked.
    /// </summary>
    public static double AverageWithTolerance(IReadOnlyList<TrackedValue> first, IReadOnlyList<TrackedValue> second, double maxMissingRatio, double minTrackedRatio, Func<Vector32, Vector32, double> metric)
    {
        if (first.Count == 0 || first.Count != second.Count)
        {
            return double.NaN;
        }

        int missing = 0;
        List<int> tracked = new List<int>();
        List<int> inferred = new List<int>();
        for (int i = 0; i < first.Count; i++)
        {
            // A frame counts as missing if either side is NotTracked, as tracked only if both
            // sides are Tracked, and as inferred in every other case.
            if (first[i].Tracking == TrackingState.NotTracked || second[i].Tracking == TrackingState.NotTracked)
            {
                missing++;
            }
            else if (first[i].Tracking == TrackingState.Tracked && second[i].Tracking == TrackingState.Tracked)
            {
                tracked.Add(i);
            }
            else
            {
                inferred.Add(i);
            }
        }

        // Example: 10 frames with 3 missing and maxMissingRatio 0.25 give 0.3 > 0.25, so the
        // result is NaN; with a limit of 0.4 the method continues.
        if ((double)missing / first.Count > maxMissingRatio)
        {
            return double.NaN;
        }

        // used refers to the same list as tracked, so AddRange extends tracked itself. Example: 10
        // frames, 4 tracked, 3 inferred and a threshold of 0.5 give 0.4 < 0.5, so the average
        // covers 7 frames.
        List<int> used = tracked;
        if ((double)tracked.Count / first.Count < minTrackedRatio)
        {
            used.AddRange(inferred);
        }
        // If used is empty, Average throws InvalidOperationException, e.g. when no frame is
        // tracked and the tracked-ratio threshold is 0.
        return used.Average(i => metric(first[i].Value, second[i].Value));
    }
}
