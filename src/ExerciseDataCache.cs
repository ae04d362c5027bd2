/*
 * Caches tracked-value series per exercise and tracking point type, together with a frame window
 * per exercise and one display interval. AddItem registers an exercise once, lets it process
 * against this cache, then gives each of its tracking points an empty series. ApplyRecord later
 * replaces every cached series from a captured record through the evaluator, takes the interval
 * from the exercise's rate or weight, and resets all registered exercises. Readers slice series by
 * frame range; the window-based getters need SetExerciseWindow called for that exercise first and
 * throw otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

public sealed class ExerciseDataCache
{
    private readonly List<ExerciseBase> _originalVisualizations = new List<ExerciseBase>();

    private readonly Dictionary<ExerciseId, Dictionary<TrackingPointType, IReadOnlyList<TrackedValue>>> _visualizations =
        new Dictionary<ExerciseId, Dictionary<TrackingPointType, IReadOnlyList<TrackedValue>>>();

    private readonly Dictionary<ExerciseId, FrameRange> _filters = new Dictionary<ExerciseId, FrameRange>();

    private double _displayDuration;

    public ExerciseDataCache()
    {
        // Default interval, kept until ApplyRecord overwrites it.
        _displayDuration = 30;
    }

    public List<ExerciseBase> GetItems()
    {
        return _originalVisualizations;
    }

    public ICollection<TrackingPointType> GetTrackedPoints(ExerciseId exerciseId)
    {
        // Throws KeyNotFoundException for an exercise that no AddItem or EnsureTrackingPoint call
        // has registered.
        return _visualizations[exerciseId].Keys;
    }

    public double GetIntervalSeconds()
    {
        return _displayDuration;
    }

    private void SetIntervalSeconds(double value)
    {
        _displayDuration = value;
    }

    public void SetExerciseWindow(ExerciseId exerciseId, FrameRange filter)
    {
        // Removing first lets a later call replace an earlier window instead of failing on a
        // duplicate key in Add.
        if (_filters.ContainsKey(exerciseId))
        {
            _filters.Remove(exerciseId);
        }

        _filters.Add(exerciseId, filter);
    }

    public void AddItem(ExerciseBase visualization)
    {
        // Duplicate detection goes through IndexOf, so an item equal to one already listed is
        // skipped entirely, including Process.
        if (_originalVisualizations.IndexOf(visualization) == -1)
        {
            // Process runs before the item is listed and before its own tracking points get
            // series.
            visualization.Process(this);
            _originalVisualizations.Add(visualization);
            EnsureTrackingPoints(visualization.GetExerciseId(), visualization.GetTrackingPoints());
        }
    }

    public void EnsureTrackingPoint(ExerciseId exerciseId, TrackingPointType point)
    {
        Dictionary<TrackingPointType, IReadOnlyList<TrackedValue>> visualizationData;
        if (_visualizations.ContainsKey(exerciseId))
        {
            visualizationData = _visualizations[exerciseId];
        }
        else
        {
            visualizationData = new Dictionary<TrackingPointType, IReadOnlyList<TrackedValue>>();
            _visualizations.Add(exerciseId, visualizationData);
        }

        // An existing series is left untouched, so repeated calls for the same point are harmless.
        if (!visualizationData.ContainsKey(point))
        {
            visualizationData.Add(point, new List<TrackedValue>());
        }
    }

    private void EnsureTrackingPoints(ExerciseId exerciseId, IEnumerable<TrackingPointType> points)
    {
        Dictionary<TrackingPointType, IReadOnlyList<TrackedValue>> visualizationData;
        if (_visualizations.ContainsKey(exerciseId))
        {
            visualizationData = _visualizations[exerciseId];
        }
        else
        {
            visualizationData = new Dictionary<TrackingPointType, IReadOnlyList<TrackedValue>>();
            _visualizations.Add(exerciseId, visualizationData);
        }

        foreach (TrackingPointType point in points)
        {
            if (!visualizationData.ContainsKey(point))
            {
                visualizationData.Add(point, new List<TrackedValue>());
            }
        }
    }

    public void AddItems(IEnumerable<ExerciseBase> visualizations)
    {
        foreach (ExerciseBase visualization in visualizations)
        {
            AddItem(visualization);
        }
    }

    public IReadOnlyList<TrackedValue> GetSamples(ExerciseId exerciseId, TrackingPointType visualization)
    {
        return _visualizations[exerciseId][visualization];
    }

    public IReadOnlyList<TrackedValue> GetWindowSamples(ExerciseId exerciseId, TrackingPointType visualization, int filterBeginFrame, int filterEndFrame)
    {
        TrackedValue[] dataReturned =
            SliceFrames(GetSamples(exerciseId, visualization), filterBeginFrame, filterEndFrame).ToArray();

        return dataReturned;
    }

    private static IEnumerable<TrackedValue> SliceFrames(IEnumerable<TrackedValue> data, int beginFrame,
        int endFrame)
    {
        // Begin is clamped before the count is taken, and end is exclusive. Example: begin -5, end
        // 10 gives begin 0 and 10 frames (0 to 9); begin 8, end 3 gives a count of 0 and an empty
        // result.
        beginFrame = Math.Max(0, beginFrame);
        int frameCount = Math.Max(0, endFrame - beginFrame);
        // A begin past the end of the series yields an empty sequence rather than an error.
        return data.Skip(beginFrame).Take(frameCount);
    }

    public IReadOnlyList<Vector32> GetWindowFrames(ExerciseId exerciseId, TrackingPointType visualization)
    {
        if (_filters.ContainsKey(exerciseId))
        {
            FrameRange capturedDataFilter = _filters[exerciseId];
            if (capturedDataFilter.IsEmpty())
            {
                // An empty window returns at once without reading the series.
                return new Vector32[] { };
            }

            IReadOnlyList<TrackedValue> liveDataFiltered = GetWindowSamples(exerciseId, visualization,
                capturedDataFilter.StartFrame, capturedDataFilter.EndFrame);

            // Untracked samples are dropped, so the result can be shorter than the window and its
            // indexes need not match frame numbers.
            return liveDataFiltered.Where(d => d.IsTracked()).Select(d => d.Value).ToArray();
        }

        throw new ApplicationException(StringTable.Resolve(1922762110));
    }

    public IReadOnlyList<TrackedValue> GetWindowSamplesChecked(ExerciseId exerciseId, TrackingPointType visualization)
    {
        if (_filters.ContainsKey(exerciseId))
        {
            FrameRange capturedDataFilter = _filters[exerciseId];
            if (capturedDataFilter.IsEmpty())
            {
                // Unlike GetWindowFrames, untracked samples are kept here, so positions still line
                // up with frames in the window.
                return new TrackedValue[] { };
            }

            return GetWindowSamples(exerciseId, visualization, capturedDataFilter.StartFrame,
                capturedDataFilter.EndFrame).ToArray();
        }

        throw new ApplicationException(StringTable.Resolve(1922762171));
    }

    public IEnumerable<Vector32> EnumerateWindowFrames(ExerciseId exerciseId, TrackingPointType visualization, int filterBeginFrame,
        int filterEndFrame)
    {
        // The range is supplied by the caller, so no stored window is needed; the tracked-only
        // filter below stays lazy over the sliced array.
        IReadOnlyList<TrackedValue> dataFiltered =
            GetWindowSamples(exerciseId, visualization, filterBeginFrame, filterEndFrame);
        return dataFiltered.Where(d => d.IsTracked()).Select(d => d.Value);
    }

    public TrackedValue? GetSampleAt(ExerciseId exerciseId, TrackingPointType visualization, int endIndex)
    {
        Dictionary<TrackingPointType, IReadOnlyList<TrackedValue>> visualizationData;
        IReadOnlyList<TrackedValue> allCapturedData;
        // Null is returned only when the exercise or point is unknown; an index outside the series
        // is not checked here.
        if (_visualizations.TryGetValue(exerciseId, out visualizationData) &&
            visualizationData.TryGetValue(visualization, out allCapturedData))
        {
            return allCapturedData[endIndex];
        }

        return null;
    }

    public void ResetItems()
    {
        foreach (ExerciseBase visualization in _originalVisualizations)
        {
            // Only the exercises are reset; cached series stay as they are.
            visualization.Reset();
        }
    }

    public void ApplyRecord(Gallabex.CapturedData.Record capture, TrackingPointEvaluator evaluator)
    {
        var resetCapturedData = false;

        foreach (ExerciseId exerciseId in _visualizations.Keys)
        {
            // Single throws if the record holds no exercise with this id or more than one.
            ExerciseRecord exercise = capture.Exercises.Single(e => e.GetExerciseId() == exerciseId);

            Dictionary<TrackingPointType, IReadOnlyList<TrackedValue>> visualizationData = _visualizations[exerciseId];
            // Keys are copied to an array so the loop does not enumerate the dictionary it is
            // writing into.
            TrackingPointType[] keys = visualizationData.Keys.ToArray();
            for (int i = 0; i < keys.Length; i++)
            {
                TrackingPointType key = keys[i];
                visualizationData[key] = evaluator.GetFullSeries(key, exercise, resetCapturedData);
            }

            double? rate = exercise.ComputeRate();
            // The interval is set once per exercise, so with several exercises the last one
            // visited decides the value.
            SetIntervalSeconds(rate.HasValue
                ? rate.Value
                : exercise.Weight);
        }

        // Exercises are reset only after every series has been replaced.
        ResetItems();
    }
}
