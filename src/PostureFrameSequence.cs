/*
 * Turns an exercise recording into per-frame posture snapshots built from tracked body points.
 * Create builds the point source: evaluator samples, with any additional points combined in ahead
 * of them, then filtered to the exercise's point types. If no postures are given, Create uses a
 * single range that covers every frame. It then computes a base ground point and precomputes, for
 * each posture, smoothed samples with motion directions. BuildFrame reads those precomputed
 * samples through GetSpine, so both setup steps in Create must finish before any frame is built.
 * Frames outside every posture fall back to raw points with an undefined motion.
 */
using Gallabex.PostureAssessment.TrackingPoints;
using System.Linq;
using System.Collections.Generic;

public sealed class PostureFrameSequence
{
    private readonly ExerciseRecord exercise;
    private readonly IReadOnlyList<FrameRange> postures;
    private readonly ITrackingPointSource trackedPoints;
    private readonly PlaneEquation basePlaneInWorld;
    /// <summary>
    /// Holds the evaluator's scale factor, which BuildFrame passes through unchanged as the
    /// snapshot score.
    /// </summary>
    private readonly double baseGroundPlaneHeightOffset;

    /// <summary>
    /// Indexed like postures; for each point type it holds one sample per frame of that posture,
    /// with sample 0 at the posture's StartFrame.
    /// </summary>
    private IReadOnlyList<IReadOnlyDictionary<TrackingPointType, ThemeSet[]>>
        enhancedBodyPartPoseEstimationResults;

    /// <summary>
    /// Set once by InferBaseGroundPlaneHeightOffset and copied into every snapshot as its tertiary
    /// status.
    /// </summary>
    private TrackedValue baseGroundPoint = TrackedValue.Untracked;

    private PostureFrameSequence(ExerciseRecord exercise, IReadOnlyCollection<FrameRange> postures,
        ITrackingPointSource trackedPoints, PlaneEquation basePlaneInWorld, double baseGroundPlaneHeightOffset)
    {
        this.exercise = exercise;
        // Copies the ranges into an array so that the indices returned by CurrentPosture line up
        // with the enhanced results list.
        this.postures = postures.ToArray();
        this.trackedPoints = trackedPoints;
        this.basePlaneInWorld = basePlaneInWorld;
        this.baseGroundPlaneHeightOffset = baseGroundPlaneHeightOffset;
    }

    /// <summary>
    /// Motion used when no direction can be derived: frames outside any posture, or no change
    /// between neighbouring points.
    /// </summary>
    private static readonly Vector32 defaultBodyPartSpeed = Vector32.Undefined;

    public static PostureFrameSequence Create(ExerciseRecord exercise, TrackingPointEvaluator evaluator,
        ITrackingPointSource additionalPoints, IReadOnlyCollection<FrameRange> postures)
    {
        ITrackingPointSource source = new PostureSampleSource(evaluator, exercise.GetExerciseId());
        if (additionalPoints != null)
        {
            // The additional points are listed before the evaluator-backed source in the combined
            // cache.
            source = new CombinedTrackedPointsCache(new[] { additionalPoints, source });
        }

        IReadOnlyCollection<TrackingPointType> pointTypes =
            ExerciseTrackingPoints.GetTrackingPoints(exercise.GetExerciseId());
        source = new FilteredTrackingSource(source, pointTypes, 0, int.MaxValue);

        if (postures == null || !postures.Any())
        {
            // A single range from frame 0 to the last frame index, weighted by the exercise
            // weight; with zero sets the range ends at -1.
            postures = new[] { new FrameRange(0, exercise.GetSetCount() - 1, exercise.Weight) };
        }

        PostureFrameSequence sequence = new PostureFrameSequence(exercise, postures, source,
            evaluator.GetFloorPlane(), evaluator.GetScaleFactor());
        // The ground point is computed first. EnhanceBodyPartPoseEstimation must run before Create
        // returns because GetSpine indexes its results.
        sequence.InferBaseGroundPlaneHeightOffset();
        sequence.EnhanceBodyPartPoseEstimation();
        return sequence;
    }

    private IEnumerable<TrackingPointType> TwoSidedTrackingPoints()
    {
        // A null type list from the source is treated as empty, so every loop over point types
        // simply does nothing.
        return trackedPoints.GetTrackingPointTypes() ?? Enumerable.Empty<TrackingPointType>();
    }

    private void InferBaseGroundPlaneHeightOffset()
    {
        // Ordering by StartFrame makes the earliest posture whose averaged primary point is
        // tracked win; later postures are only tried after it.
        baseGroundPoint = postures.OrderBy(posture => posture.StartFrame)
            .Select(AveragePrimaryPoint)
            .FirstOrDefault(point => point.IsTracked());
    }

    private void EnhanceBodyPartPoseEstimation()
    {
        // Each point type gets an array covering every frame, so array indices equal frame numbers
        // and smoothing runs across posture boundaries.
        Dictionary<TrackingPointType, TrackedValue[]> pointsByType
            = TwoSidedTrackingPoints().ToDictionary(pointType => pointType,
                pointType => Enumerable.Range(0, exercise.GetSetCount()).Select(frame =>
                    GetTrackedPointCloud(pointType, frame)).ToArray());

        foreach (TrackingPointType twoSidedBodyPart in pointsByType.Keys)
        {
            // Called for its effect on each array; the same arrays are sliced per posture below.
            KernelSmoother.SmoothValues(pointsByType[twoSidedBodyPart], 4, 1d);
        }

        var results = new List<IReadOnlyDictionary<TrackingPointType, ThemeSet[]>>();
        foreach (FrameRange posture in postures)
        {
            Dictionary<TrackingPointType, ThemeSet[]> postureSamples = TwoSidedTrackingPoints().ToDictionary(
                pointType => pointType,
                pointType =>
                {
                    TrackedValue[] points = pointsByType[pointType];
                    // Slices this posture's frames out of the full array. GetBodyPartMotion still
                    // sees the neighbours outside the posture, so a posture's first and last
                    // frames can get a central difference.
                    return Enumerable.Range(posture.StartFrame, posture.FrameCount())
                        .Select(frame => new ThemeSet(points[frame], GetBodyPartMotion(points, frame)))
                        .ToArray();
                });

            results.Add(postureSamples);
        }

        enhancedBodyPartPoseEstimationResults = results.AsReadOnly();
    }

    public PostureSnapshot BuildFrame(int frame)
    {
        TrackingSession session = exercise.GetSets()[frame];
        session.GetMetricsTracker();
        session.GetPrimaryStore();
        PostureSnapshot snapshot = new PostureSnapshot();
        // The forehead centre is read raw from the source, not from the smoothed samples.
        snapshot.SetPrimaryStatus(GetTrackedPointCloud(TrackingPointType.ForeheadCenter, frame));
        snapshot.SetTertiaryStatus(baseGroundPoint);
        snapshot.SetScore(baseGroundPlaneHeightOffset);
        snapshot.SetReadings(GetSpine(frame));

        SelectionState centerOfMass;
        // Center of mass is present only if GetSpine found it active; its current position is then
        // projected onto the floor plane, and its tracking state is kept.
        if (snapshot.GetReadings().TryGetValue(TrackingPointType.CenterOfMass, out centerOfMass))
        {
            ThemeSet current = centerOfMass.GetCurrentItem();
            snapshot.SetSecondaryStatus(new TrackedValue(current.GetPrimaryFont(),
                basePlaneInWorld.ProjectPoint(current.GetPrimaryColor())));
        }

        return snapshot;
    }

    private TrackedValue AveragePrimaryPoint(FrameRange range)
    {
        // Exercises without a primary point always give Untracked.
        TrackingPointType? primaryPoint = ExerciseTrackingPoints.GetPrimaryPoint(exercise.GetExerciseId());
        if (primaryPoint.HasValue)
        {
            // Walks the range's frames in order and keeps at most the first five tracked samples.
            // For example, with StartFrame 10 and frames 11 and 13 untracked, it keeps frames 10,
            // 12, 14, 15 and 16.
            List<TrackedValue> samples = exercise.GetSets()
                .Skip(range.StartFrame)
                .Take(range.FrameCount())
                .Select((session, offset) => BetterTrackedPointValue(primaryPoint.Value, range.StartFrame + offset))
                .Where(sample => sample.HasValue && sample.Value.IsTracked())
                .Take(5)
                .Select(sample => sample.Value)
                .ToList();
            if (samples.Count > 0)
            {
                Vector32 average = new Vector32
                {
                    X = samples.Sum(sample => sample.Value.X) / samples.Count,
                    Y = samples.Sum(sample => sample.Value.Y) / samples.Count,
                    Z = samples.Sum(sample => sample.Value.Z) / samples.Count
                };
                // The average takes the weakest tracking state among the samples it used.
                return new TrackedValue(samples.Min(sample => sample.Tracking),
                    basePlaneInWorld.ProjectPoint(average));
            }
        }

        return TrackedValue.Untracked;
    }

    private TrackedValue? BetterTrackedPointValue(TrackingPointType pointType, int frame)
    {
        TrackedValue? value = trackedPoints.GetTrackedValue(pointType, frame);
        if (value == null)
        {
            // The ankle midpoint is synthesized only when the source does not list that type and
            // both ankles have values; any other missing point stays null.
            if (!trackedPoints.GetTrackingPointTypes().Contains(pointType) &&
                pointType == TrackingPointType.AnklesMiddleAnatomic)
            {
                TrackedValue? left = trackedPoints.GetTrackedValue(TrackingPointType.AnkleLeftAnatomic, frame);
                TrackedValue? right = trackedPoints.GetTrackedValue(TrackingPointType.AnkleRightAnatomic, frame);
                if (left != null && right != null)
                {
                    TrackingState tracking = left.Value.Tracking < right.Value.Tracking
                        ? left.Value.Tracking
                        : right.Value.Tracking;
                    // The midpoint is the mean of the two ankle positions, tagged with the lower
                    // of the two tracking states.
                    value = new TrackedValue(tracking, 0.5 * (left.Value.Value + right.Value.Value));
                }
            }
        }

        return value;
    }

    private IReadOnlyDictionary<TrackingPointType, SelectionState> GetSpine(int frame)
    {
        // Null when the frame lies in no posture range.
        int? current = CurrentPosture(frame);

        var readings = new Dictionary<TrackingPointType, SelectionState>();
        foreach (TrackingPointType twoSidedTrackingPoint in TwoSidedTrackingPoints())
        {
            var state = new SelectionState();
            if (current != null)
            {
                int first = postures[current.Value].StartFrame;
                ThemeSet[] samples = enhancedBodyPartPoseEstimationResults[current.Value][twoSidedTrackingPoint];

                // For a posture starting at frame 20, frame 23 uses sample 3. Pending items get
                // samples 0–2 (earlier frames), and history items get samples 4 onward (later
                // frames).
                state.SetCurrentItem(samples[frame - first]);
                state.SetPendingItems(samples.Take(frame - first));
                state.SetHistoryItems(samples.Skip(frame - first + 1));
            }
            else
            {
                TrackedValue point = GetTrackedPointCloud(twoSidedTrackingPoint, frame);
                state.SetCurrentItem(new ThemeSet(point, defaultBodyPartSpeed));
            }

            // Points whose current sample is not active are left out of the readings altogether.
            if (state.GetCurrentItem().IsActive())
            {
                readings.Add(twoSidedTrackingPoint, state);
            }
        }

        return readings;
    }

    private TrackedValue GetTrackedPointCloud(TrackingPointType pointType, int frame)
    {
        TrackedValue? value = trackedPoints.GetTrackedValue(pointType, frame);
        if (value == null)
        {
            return TrackedValue.Untracked;
        }

        return value.Value;
    }

    private int? CurrentPosture(int frame)
    {
        // Returns the index of the first range in list order that contains the frame, so
        // overlapping ranges resolve to the earlier one.
        return
            postures.Select((posture, index)
                    => new Pair<FrameRange, int>(posture, index))
                .Where(pair => pair.GetFirst().Contains(frame))
                .FirstOrDefault()?.GetSecond();
    }

    private static Vector32 GetBodyPartMotion(TrackedValue[] points, int index)
    {
        TrackedValue current = points[index];
        TrackedValue previous = index > 0 ? points[index - 1] : TrackedValue.Untracked;
        TrackedValue next = index < points.Length - 1 ? points[index + 1] : TrackedValue.Untracked;
        // Prefers a central difference next−previous. It falls back to current−previous, then
        // next−current, and gives zero when fewer than two neighbouring points are tracked.
        // Example: previous (0,0,0) and next (2,0,0) give (2,0,0), normalized to (1,0,0).
        Vector32 difference = previous.IsTracked() &&
                              next.IsTracked()
            ? next.Value -
              previous.Value
            : previous.IsTracked() && current.IsTracked() ? current.Value - previous.Value :
            current.IsTracked() &&
            next.IsTracked()
                ? next.Value - current.Value
                : Vector32.Zero;
        // A zero difference is not normalized; the undefined motion is returned instead.
        if (!(difference == Vector32.Zero))
        {
            return Vector32.Normalize(difference);
        }

        return defaultBodyPartSpeed;
    }
}
