/*
 * An abstract base for per-exercise reports keeps its items, measurement window, tracking points
 * and samples in a private ExerciseDataCache, keyed by the exercise id given at construction.
 * Subclasses fill the cache through the protected members, and callers query tracking points and
 * sample lists through the public getters. ApplySession passes a record and an evaluator to the
 * cache and keeps the evaluator's secondary transform. The ITrackingPointSource lookup applies
 * that transform to each sample, so samples read through that interface before ApplySession use
 * the identity placement.
 */
using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment.TrackingPoints;

public abstract class ExerciseReportBase : ITrackingPointSource
{
	private readonly ExerciseId _exerciseId;
	private readonly string _title;
	protected readonly ExerciseDataCache dataStore;
	/// <summary>
	/// Replaced on every ApplySession call, so only the most recent evaluator's transform affects
	/// interface lookups.
	/// </summary>
	private Placement _transform = Placement.Identity;

	protected ExerciseReportBase(ExerciseId exerciseId, string title)
	{
		_exerciseId = exerciseId;
		_title = title;
		dataStore = new ExerciseDataCache();
	}

	protected ExerciseReportBase(ExerciseId exerciseId, string title, List<ExerciseBase> items) : this(exerciseId, title)
	{
		AddRecords(items);
	}

	public ExerciseId GetExerciseId()
	{
		return _exerciseId;
	}

	public string GetTitle()
	{
		return _title;
	}

	public IReadOnlyList<ExerciseBase> GetRecords()
	{
		return dataStore.GetItems();
	}

	public IEnumerable<LazyValue<FrameRange>> GetTypedRecords()
	{
		// Only records that are LazyValue<FrameRange> are returned, and all other record kinds are
		// skipped.
		return GetRecords().OfType<LazyValue<FrameRange>>();
	}

	public ICollection<TrackingPointType> GetTrackingPoints()
	{
		return dataStore.GetTrackedPoints(GetExerciseId());
	}

	public ICollection<TrackingPointType> GetVisibleTrackingPoints()
	{
		// Drops the technical points and returns a new list rather than the cache's collection.
		return GetTrackingPoints().Where(type => !PointExclusions.IsTechnicalPoint(type)).ToList();
	}

	public IReadOnlyList<TrackedValue> GetReadings(TrackingPointType trackingPointType)
	{
		return dataStore.GetSamples(GetExerciseId(), trackingPointType);
	}

	protected void AddMeasurement(ref FrameRange range)
	{
		dataStore.SetExerciseWindow(_exerciseId, range);
	}

	protected void AddRecords(IEnumerable<ExerciseBase> items)
	{
		dataStore.AddItems(items);
	}

	protected void RemoveTrackingPoint(TrackingPointType type)
	{
		dataStore.EnsureTrackingPoint(_exerciseId, type);
	}

	public virtual void ApplySession(Record record, TrackingPointEvaluator evaluator)
	{
		dataStore.ApplyRecord(record, evaluator);
		_transform = evaluator.GetSecondaryTransform();
	}

	IEnumerable<TrackingPointType> ITrackingPointSource.GetTrackingPointTypes()
	{
		return GetTrackingPoints();
	}

	/// <summary>
	/// Unlike GetReadings, which returns cached samples unchanged, this path moves the sample's
	/// value through the current transform.
	/// </summary>
	TrackedValue? ITrackingPointSource.GetTrackedValue(TrackingPointType trackingPointType, int frameIndex)
	{
		var record = dataStore.GetSampleAt(GetExerciseId(), trackingPointType, frameIndex);
		// A missing sample is returned as null, and a present one keeps its Tracking and has only
		// its Value transformed.
		if (record.HasValue) {
			record = new TrackedValue(record.Value.Tracking, _transform.Apply(record.Value.Value));
		}
		return record;
	}
}
