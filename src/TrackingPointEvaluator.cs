/*
 * Computes per-set positions and tracking states for named body points of a recording, either by
 * measuring them from a set's skeleton snapshot and depth view or by reading precomputed values
 * from a replaceable cache. The constructor derives floor-based transforms from the record and
 * builds a table mapping each point type to a PointRule that holds source joint indices,
 * dependencies, a measure delegate and an optional series adjuster. Evaluate consults the cache
 * first when it is locked or the rule is override-only; otherwise it combines joint and dependency
 * states and calls the measure, then applies the primary transform unless raw is requested. Series
 * methods evaluate a slice of an exercise's sets and let the rule adjust the whole list, and
 * PivotToSamples turns per-point lists into per-set dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// Evaluates 'TrackingPointType's for the sets of a recording using the skeleton and depth data of each set.
/// </summary>
public sealed partial class TrackingPointEvaluator
{
	/// <summary>
	/// The recording all values come from; when it is null the constructor skips all setup, and
	/// Evaluate and GetSeries return Untracked values without reading any rule.
	/// </summary>
	private readonly Record mRecord;

	/// <summary>
	/// The constructor sets this to Vector32.Zero, and the SensorOrigin rule returns it unchanged.
	/// </summary>
	private readonly Vector32 mReferenceOrigin;

	/// <summary>
	/// Read from the record once in the constructor; both transforms below are built from it.
	/// </summary>
	private readonly PlaneEquation mFloor;

	/// <summary>
	/// The constructor does not set this, so it stays 0 until SetScaleFactor is called, and while
	/// it is 0 the offset term in ToPrimarySpace adds nothing.
	/// </summary>
	private double mScaleFactor;

	/// <summary>
	/// Applied to measured and cached values when Evaluate runs with raw false, and as the first
	/// step of ToDisplayValue.
	/// </summary>
	private readonly Placement mPrimaryTransform;

	/// <summary>
	/// Built from the same floor by Placement.FromSource; ToDisplayValue applies it last, after the
	/// primary transform and the scaled offset.
	/// </summary>
	private readonly Placement mSecondaryTransform;

	/// <summary>
	/// The zero vector moved by the secondary transform; the CoordinateSystemOrigin rule returns it
	/// as its value.
	/// </summary>
	private readonly Vector32 mFloorOrigin;

	/// <summary>
	/// The transformed origin is subtracted from the transformed unit Y, so this holds a direction
	/// rather than a position.
	/// </summary>
	private readonly Vector32 mFloorUpDirection;

	/// <summary>
	/// Cached tracking point values per set.
	/// </summary>
	private Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> mSeriesCache;

	/// <summary>
	/// When set, cached values are used for every tracking point and the cache can no longer be replaced.
	/// </summary>
	private bool mCacheLocked;

	/// <summary>
	/// 'TrackingPointType's mapped to the rules that evaluate them.
	/// </summary>
	private Dictionary<TrackingPointType, PointRule> mRules;

	/// <summary>
	/// Constructs a new 'TrackingPointEvaluator' from the given 'Record'.
	/// </summary>
	/// <param name="record">A 'Record'.</param>
	public TrackingPointEvaluator(Record record)
	{
		mRecord = record;
		// Starts absent, so no override exists until SetSeriesCache supplies a dictionary.
		mSeriesCache = null;

		// With a null record the floor, transforms and rule table keep their default values.
		if (record != null)
		{
			mReferenceOrigin = Vector32.Zero;
			mFloor = FloorExtensions.GetRecordFloor(record);
			mPrimaryTransform = Placement.Create(mFloor);
			mSecondaryTransform = Placement.FromSource(mFloor);
			mFloorOrigin = mSecondaryTransform.Apply(Vector32.Zero);
			// Subtracting the transformed origin removes the translation, leaving only the
			// transformed up axis.
			mFloorUpDirection = mSecondaryTransform.Apply(Vector32.UnitY) - mFloorOrigin;

			// Rules are built only for a non-null record; their delegates read the transforms and
			// origins set above each time they run.
			BuildRules();
		}
	}

	/// <summary>
	/// Gets the 'Record'.
	/// </summary>
	public Record GetCapturedRecord()
	{
		return mRecord;
	}

	/// <summary>
	/// Gets the floor of the recording.
	/// </summary>
	public PlaneEquation GetFloorPlane()
	{
		return mFloor;
	}

	/// <summary>
	/// Gets the scale factor.
	/// </summary>
	public double GetScaleFactor()
	{
		return mScaleFactor;
	}

	/// <summary>
	/// Sets the scale factor.
	/// </summary>
	public void SetScaleFactor(double scaleFactor)
	{
		// No range check is made; ToPrimarySpace multiplies offsets by this value and divides by
		// ScoringWeights.ScoreScale.
		mScaleFactor = scaleFactor;
	}

	/// <summary>
	/// Gets the transform into floor space.
	/// </summary>
	public Placement GetPrimaryTransform()
	{
		return mPrimaryTransform;
	}

	/// <summary>
	/// Gets the transform back out of floor space.
	/// </summary>
	public Placement GetSecondaryTransform()
	{
		return mSecondaryTransform;
	}

	/// <summary>
	/// Gets the cached tracking point values.
	/// </summary>
	public Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> GetSeriesCache()
	{
		// Returns the stored dictionary itself, so edits made through it change later override
		// lookups.
		return mSeriesCache;
	}

	/// <summary>
	/// Sets the cached tracking point values.
	/// </summary>
	/// <exception cref="System.InvalidOperationException">Refused to replace the cache while it is locked.</exception>
	public void SetSeriesCache(Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> cache)
	{
		// While locked the current cache stays in place; calling SetCacheLocked(false) allows
		// replacement again.
		if (IsCacheLocked())
		{
			throw new InvalidOperationException(string.Format(StringTable.Resolve(1922762232), StringTable.Resolve(1922761785), StringTable.Resolve(1922761760), StringTable.Resolve(1922761737)));
		}

		// Stored by reference; null is accepted and makes every override lookup miss.
		mSeriesCache = cache;
	}

	/// <summary>
	/// Gets whether the cache is locked.
	/// </summary>
	public bool IsCacheLocked()
	{
		return mCacheLocked;
	}

	/// <summary>
	/// Sets whether the cache is locked.
	/// </summary>
	public void SetCacheLocked(bool on)
	{
		// Besides guarding SetSeriesCache, the flag makes Evaluate and the private EvaluateState
		// and EvaluateValue prefer cached entries for every point, not only override-only ones.
		mCacheLocked = on;
	}

	// Query

	/// <summary>
	/// Evaluates the given tracking point for a set.
	/// </summary>
	/// <param name="point">Tracking point.</param>
	/// <param name="session">Set.</param>
	/// <param name="raw">When not set, the value is moved into floor space.</param>
	/// <returns>A 'TrackedValue'; failure is expressed as '<see cref="TrackedValue.Untracked"/>'.</returns>
	public TrackedValue Evaluate(TrackingPointType point, TrackingSession session, bool raw)
	{
		// Checked before the rule lookup, because no rule table is built without a record.
		if (GetCapturedRecord() == null)
		{
			return TrackedValue.Untracked;
		}

		// The dictionary indexer throws KeyNotFoundException for a point type that BuildRules did
		// not add; the rule is a copy of the stored struct.
		var rule = mRules[point];

		// The cache is read for every rule while locked, and for override-only rules whether
		// locked or not.
		if (IsCacheLocked() || rule.State == RuleKind.OverrideOnly)
		{
			if (TryGetOverride(point, session, out var cached))
			{
				// Cached values are kept untransformed, so the same primary transform used for
				// measured values is applied here while the cached tracking state passes through
				// unchanged.
				if (!raw)
				{
					return new TrackedValue(cached.Tracking, mPrimaryTransform.Apply(cached.Value));
				}

				return cached;
			}

			// Override-only points have no measure, so a cache miss ends as Untracked; a miss for
			// a measurable rule under a locked cache falls through to measuring.
			if (rule.State == RuleKind.OverrideOnly)
			{
				return TrackedValue.Untracked;
			}
		}

		// The state comes from the rule's own joints and dependencies; dependencies go through the
		// point overload, so they can still read the cache.
		var state = EvaluateState(ref rule, session);
		// The value is measured even when the state is NotTracked, so callers must check the state
		// before trusting it.
		var value = Measure(ref rule, session);

		if (!raw)
		{
			return new TrackedValue(state, mPrimaryTransform.Apply(value));
		}

		return new TrackedValue(state, value);
	}

	/// <summary>
	/// Evaluates the given tracking point for all sets of the exercise.
	/// </summary>
	public IReadOnlyList<TrackedValue> GetFullSeries(TrackingPointType point, ExerciseRecord exercise, bool raw)
	{
		// Covers every set: skip 0 and take the exercise's set count.
		return GetSeries(point, exercise, 0, exercise.GetSetCount(), raw);
	}

	/// <summary>
	/// Evaluates the given tracking point for the sets in the range [start, end).
	/// </summary>
	public IReadOnlyList<TrackedValue> GetRangeSeries(TrackingPointType point, ExerciseRecord exercise, FrameRange range, bool raw)
	{
		if (range.IsEmpty())
		{
			return new TrackedValue[0];
		}

		// Frame numbers of the range serve as set indices; a negative start clamps to 0.
		var skip = Math.Max(0, range.StartFrame);
		// Take is the end minus the clamped start, never below zero: start -3 and end 5 give skip
		// 0, take 5; start 2 and end 6 give skip 2, take 4; a take past the last set is cut short
		// by Take.
		var take = Math.Max(0, range.EndFrame - skip);

		return GetSeries(point, exercise, skip, take, raw);
	}

	/// <summary>
	/// Evaluates the given tracking points for the sets in the range [start, end), returning them as a dictionary of lists.
	/// </summary>
	public IReadOnlyDictionary<TrackingPointType, IReadOnlyList<TrackedValue>> GetRangeSeriesMap(IEnumerable<TrackingPointType> points, ExerciseRecord exercise, FrameRange range, bool raw)
	{
		// Each point is evaluated separately over the same range; ToDictionary throws
		// ArgumentException if points contains a type twice.
		return points.ToDictionary(point => point, point => GetRangeSeries(point, exercise, range, raw));
	}

	/// <summary>
	/// Converts the given dictionary of lists to a list of dictionaries.
	/// </summary>
	/// <param name="source">Source dictionary.</param>
	public static List<Dictionary<TrackingPointType, TrackedValue>> PivotToSamples(IReadOnlyDictionary<TrackingPointType, IReadOnlyList<TrackedValue>> source)
	{
		var transposedLists = new List<Dictionary<TrackingPointType, TrackedValue>>();

		foreach (var pair in source)
		{
			// ensure there are enough dictionaries available
			for (var j = transposedLists.Count; j < pair.Value.Count; ++j)
			{
				transposedLists.Add(new Dictionary<TrackingPointType, TrackedValue>());
			}

			// Value i of each list lands in dictionary i; with lists of unequal length the
			// trailing dictionaries hold fewer keys, so A with 3 values and B with 2 give 3
			// dictionaries, the third holding only A.
			for (var i = 0; i < pair.Value.Count; ++i)
			{
				// Add cannot collide, because each key occurs once in the source dictionary.
				transposedLists[i].Add(pair.Key, pair.Value[i]);
			}
		}

		return transposedLists;
	}

	/// <summary>
	/// Moves the given joint into display space, shifted by the given offset.
	/// </summary>
	public Vector32 ToDisplayValue(int index, Vector32 offset, StateSnapshot snapshot)
	{
		// The joint is read in the snapshot's own coordinates before being shifted and
		// transformed.
		var position = FrameIndexer.GetTrackingPoint(snapshot, index);
		return ToDisplayValue(position, offset);
	}

	private IReadOnlyList<TrackedValue> GetSeries(TrackingPointType point, ExerciseRecord exercise, int skip, int take, bool raw)
	{
		// Sets are evaluated in order with the same raw flag, and ToList materializes them so the
		// adjuster can edit entries in place.
		var series = exercise.GetSets().Skip(skip).Take(take).Select(session => Evaluate(point, session, raw)).ToList();

		// Without a record there is no rule table, so the Untracked series is returned unadjusted.
		if (GetCapturedRecord() == null)
		{
			return series;
		}

		var rule = mRules[point];

		// In BuildRules only the two hand-tip raw rules set Adjust.
		if (rule.HasAdjust())
		{
			// The adjuster gets the whole slice plus skip, so list position i is set skip + i of
			// the exercise, and learns whether the primary transform was already applied.
			rule.Adjust(series, exercise, skip, !raw);
		}

		return series;
	}

	private bool TryGetOverride(TrackingPointType point, TrackingSession session, out TrackedValue result)
	{
		// A missing cache, set entry or point entry each give false, with Untracked as the out
		// value.
		if (mSeriesCache != null && mSeriesCache.TryGetValue(session, out var cacheForSet) && cacheForSet.TryGetValue(point, out result))
		{
			return true;
		}

		result = TrackedValue.Untracked;
		return false;
	}

	// Evaluation

	private Vector32 Measure(ref PointRule rule, TrackingSession session)
	{
		// The set's primary store becomes the snapshot and its metrics tracker the view for every
		// measure delegate.
		return rule.Measure(session, session.GetPrimaryStore(), session.GetMetricsTracker());
	}

	/// <summary>
	/// Follows the same cache rules as Evaluate but returns only the state; dependency checks use
	/// it, so cached dependencies contribute their cached state.
	/// </summary>
	private TrackingState EvaluateState(TrackingPointType point, TrackingSession session)
	{
		var rule = mRules[point];

		if (IsCacheLocked() || rule.State == RuleKind.OverrideOnly)
		{
			if (TryGetOverride(point, session, out var cached))
			{
				return cached.Tracking;
			}

			if (rule.State == RuleKind.OverrideOnly)
			{
				// A missing override-only dependency turns any point depending on it NotTracked,
				// for example KneesMiddleAnatomic without cached knee values.
				return TrackingState.NotTracked;
			}
		}

		return EvaluateState(ref rule, session);
	}

	/// <summary>
	/// Infers a 'TrackingState' from the given rule using the set's data.
	/// </summary>
	/// <param name="rule">Point rule.</param>
	/// <param name="session">Set.</param>
	/// <returns>The inferred tracking state.</returns>
	private TrackingState EvaluateState(ref PointRule rule, TrackingSession session)
	{
		// Combines to the worst state: any NotTracked source or dependency returns NotTracked at
		// once, any Inferred lowers Tracked to Inferred, and other states are ignored. Null or
		// empty SourceIndices and Dependencies give Tracked, so CoordinateSystemOrigin and SensorOrigin
		// always count as Tracked.
		var inferred = TrackingState.Tracked;
		// Track states are indexed by joint index, so each SourceIndices entry must be a valid
		// index into GetTrackStates.
		var source = session.GetPrimaryStore();

		if (rule.SourceIndices != null)
		{
			foreach (var trackedIndex in rule.SourceIndices)
			{
				switch (source.GetTrackStates()[trackedIndex])
				{
					case TrackingState.Tracked:
						break;

					case TrackingState.Inferred:
						if (inferred == TrackingState.Tracked)
						{
							inferred = TrackingState.Inferred;
						}
						break;

					case TrackingState.NotTracked:
						return TrackingState.NotTracked;
				}
			}
		}

		if (rule.Dependencies != null)
		{
			foreach (var dependency in rule.Dependencies)
			{
				// Recurses through the cache-aware overload, so a dependency's own sources and
				// dependencies are combined the same way.
				switch (EvaluateState(dependency, session))
				{
					case TrackingState.Tracked:
						break;

					case TrackingState.Inferred:
						if (inferred == TrackingState.Tracked)
						{
							inferred = TrackingState.Inferred;
						}
						break;

					case TrackingState.NotTracked:
						return TrackingState.NotTracked;
				}
			}
		}

		return inferred;
	}

	private Vector32 EvaluateValue(TrackingPointType point, TrackingSession session)
	{
		var rule = mRules[point];

		if (IsCacheLocked() || rule.State == RuleKind.OverrideOnly)
		{
			if (TryGetOverride(point, session, out var cached))
			{
				// The cached value is returned untransformed, so Midpoint averages cached and
				// measured values in the same untransformed space.
				return cached.Value;
			}

			if (rule.State == RuleKind.OverrideOnly)
			{
				// A missing override-only value becomes the zero vector instead of failing.
				return Vector32.Zero;
			}
		}

		return Measure(ref rule, session);
	}

	private static Vector32 GetJointPosition(int index, StateSnapshot snapshot)
	{
		return FrameIndexer.GetTrackingPoint(snapshot, index);
	}

	private Vector32 ToDisplayValue(Vector32 position, Vector32 offset)
	{
		var local = ToPrimarySpace(position, offset);
		// Applying the secondary transform after the shifted primary-space position yields the
		// display value.
		return mSecondaryTransform.Apply(local);
	}

	private Vector32 ToPrimarySpace(Vector32 position, Vector32 offset)
	{
		// The offset is scaled after the primary transform: with scale factor 2 an offset o adds 2
		// times o divided by ScoringWeights.ScoreScale.
		return mPrimaryTransform.Apply(ref position) + offset * GetScaleFactor() / ScoringWeights.ScoreScale;
	}

	private static int[] GetWeightedJointIndices()
	{
		return SkeletonBoneTable.GetJointIndices();
	}

	private static Vector32 MeasureWeightedLength(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		var bodyModel = snapshot.GetSource().GetModelId();
		// The weighted length is computed from the snapshot source's model id and the snapshot's
		// blocks; session and view are not read.
		return SkeletonBoneTable.ComputeWeightedLength(bodyModel, snapshot.GetBlocks());
	}

	private Vector32 Midpoint(TrackingPointType first, TrackingPointType second, TrackingSession session)
	{
		// Component-wise average: (0,2,4) and (2,2,0) give (1,2,2); a missing override-only side
		// counts as zero, so the result is half the other point.
		return (EvaluateValue(first, session) + EvaluateValue(second, session)) / 2d;
	}

	// Rules

	private void BuildRules()
	{
		// Each point type gets exactly one entry; Add throws on a repeated key, so listing a type
		// twice fails construction.
		var rules = new Dictionary<TrackingPointType, PointRule>();

		// Override-only entries carry no measure, sources or dependencies; their values come only
		// from the cache.
		rules.Add(TrackingPointType.CenterOfMass, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.CenterOfMassRaw, new PointRule { SourceIndices = GetWeightedJointIndices(), Measure = MeasureWeightedLength });
		// SourceIndices names the joints whose track states decide the state; here it matches the
		// joint the measure reads.
		rules.Add(TrackingPointType.ShoulderLeftAnatomic, new PointRule { SourceIndices = new[] { 4 }, Measure = (session, snapshot, view) => ToDisplayValue(4, ScoringWeights.SmallRaiseWeight, snapshot) });
		rules.Add(TrackingPointType.ShoulderLeftSurface, new PointRule { SourceIndices = new[] { 4, 8 }, Measure = MeasureNearDistance });
		rules.Add(TrackingPointType.NeckBase, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.ShoulderRightAnatomic, new PointRule { SourceIndices = new[] { 8 }, Measure = (session, snapshot, view) => ToDisplayValue(8, ScoringWeights.SmallRaiseWeight, snapshot) });
		// Uses the left surface rule's joints in reverse order, paired with the far measure.
		rules.Add(TrackingPointType.ShoulderRightSurface, new PointRule { SourceIndices = new[] { 8, 4 }, Measure = MeasureFarDistance });
		rules.Add(TrackingPointType.Sacrum, new PointRule { State = RuleKind.OverrideOnly });
		// Uses dependencies instead of joints: the state is the worse of the two shoulder states,
		// and the value is their midpoint.
		rules.Add(TrackingPointType.ShouldersMiddleAnatomic, new PointRule { Dependencies = new[] { TrackingPointType.ShoulderLeftAnatomic, TrackingPointType.ShoulderRightAnatomic }, Measure = MeasureShoulderCenter });
		rules.Add(TrackingPointType.HipLeftJoint, new PointRule { SourceIndices = new[] { 12 }, Measure = (session, snapshot, view) => GetJointPosition(12, snapshot) });
		rules.Add(TrackingPointType.HipRightJoint, new PointRule { SourceIndices = new[] { 16 }, Measure = (session, snapshot, view) => GetJointPosition(16, snapshot) });
		rules.Add(TrackingPointType.KneeLeftJoint, new PointRule { SourceIndices = new[] { 13 }, Measure = (session, snapshot, view) => GetJointPosition(13, snapshot) });
		rules.Add(TrackingPointType.KneeRightJoint, new PointRule { SourceIndices = new[] { 17 }, Measure = (session, snapshot, view) => GetJointPosition(17, snapshot) });
		// Both hip dependencies are measured rules, so this midpoint does not need the cache.
		rules.Add(TrackingPointType.HipsMiddleAnatomic, new PointRule { Dependencies = new[] { TrackingPointType.HipLeftAnatomic, TrackingPointType.HipRightAnatomic }, Measure = MeasureHipCenter });
		rules.Add(TrackingPointType.ShankLeftJoint, new PointRule { SourceIndices = new[] { 14 }, Measure = (session, snapshot, view) => GetJointPosition(14, snapshot) });
		rules.Add(TrackingPointType.ShankRightJoint, new PointRule { SourceIndices = new[] { 18 }, Measure = (session, snapshot, view) => GetJointPosition(18, snapshot) });
		// Both ankle dependencies are override-only, so without cached ankles the state is
		// NotTracked and the midpoint is the zero vector.
		rules.Add(TrackingPointType.AnklesMiddleAnatomic, new PointRule { Dependencies = new[] { TrackingPointType.AnkleLeftAnatomic, TrackingPointType.AnkleRightAnatomic }, Measure = (session, snapshot, view) => Midpoint(TrackingPointType.AnkleLeftAnatomic, TrackingPointType.AnkleRightAnatomic, session) });
		rules.Add(TrackingPointType.KneesMiddleAnatomic, new PointRule { Dependencies = new[] { TrackingPointType.KneeLeftAnatomic, TrackingPointType.KneeRightAnatomic }, Measure = MeasureKneeCenter });
		rules.Add(TrackingPointType.SpineShoulder, new PointRule { SourceIndices = new[] { 20 }, Measure = (session, snapshot, view) => GetJointPosition(20, snapshot) });
		// No joints and no dependencies, so the state is always Tracked.
		rules.Add(TrackingPointType.CoordinateSystemOrigin, new PointRule { SourceIndices = new int[0], Measure = GetFloorOrigin });
		rules.Add(TrackingPointType.WristLeft, new PointRule { State = RuleKind.OverrideOnly });
		// Together with its right-side mirror this is the only rule with an Adjust, which
		// GetSeries runs over the whole series.
		rules.Add(TrackingPointType.HandTipLeftSurfaceRaw, new PointRule { SourceIndices = new[] { 21, 7 }, Measure = MeasureSegmentAngle, Adjust = AdjustSegmentAngle });
		rules.Add(TrackingPointType.WristRight, new PointRule { State = RuleKind.OverrideOnly });
		// Mirrors HandTipLeftSurfaceRaw with the right-side joints and the right-side adjustment.
		rules.Add(TrackingPointType.HandTipRightSurfaceRaw, new PointRule { SourceIndices = new[] { 23, 11 }, Measure = MeasureSegmentAngleAlt, Adjust = (values, exercise, offset, transformed) => SegmentAngleAdjustments.AdjustRight(values, exercise, offset, GetPrimaryTransform(), transformed) });
		rules.Add(TrackingPointType.AnkleLeftAnatomic, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.AnkleRightAnatomic, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.KneeLeftAnatomic, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.KneeRightAnatomic, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.HipLeftAnatomic, new PointRule { SourceIndices = new[] { 12 }, Measure = MeasureHipLeftAnatomic });
		rules.Add(TrackingPointType.HipRightAnatomic, new PointRule { SourceIndices = new[] { 16 }, Measure = (session, snapshot, view) => ToDisplayValue(16, ScoringWeights.RightShiftWeight, snapshot) });
		rules.Add(TrackingPointType.HeadTopAnatomic, new PointRule { SourceIndices = new[] { 3, 2 }, Measure = MeasureHeadTop });
		// When EdgeTracer finds no edge near the projected joint 3, the raw tracked joint 3 is
		// used instead.
		rules.Add(TrackingPointType.HeadEdge, new PointRule
		{
			SourceIndices = new[] { 3 },
			Measure = (session, snapshot, view) =>
			{
				var head = FrameIndexer.GetProjectedPoint(snapshot, 3);
				Vector32? edge = EdgeTracer.FindEdgePoint(view, head);

				if (!edge.HasValue)
				{
					return FrameIndexer.GetTrackingPoint(snapshot, 3);
				}

				return edge.GetValueOrDefault();
			}
		});
		rules.Add(TrackingPointType.HeadFront, new PointRule { SourceIndices = new[] { 3, 2 }, Measure = MeasureFrontCrossing });
		rules.Add(TrackingPointType.HeadBack, new PointRule { SourceIndices = new[] { 3, 2 }, Measure = MeasureBackCrossing });
		rules.Add(TrackingPointType.HeelLeft, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.HeelRight, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.ToeLeft, new PointRule { State = RuleKind.OverrideOnly });
		// Like CoordinateSystemOrigin, an empty joint list keeps the state Tracked.
		rules.Add(TrackingPointType.SensorOrigin, new PointRule { SourceIndices = new int[0], Measure = GetReferenceOrigin });
		rules.Add(TrackingPointType.ToeRight, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.EarRight, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.EarLeft, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.Chin, new PointRule { State = RuleKind.OverrideOnly });
		// Points that only the analysis steps produce; they are read from the cache.
		rules.Add(TrackingPointType.ShoulderLeftSurfaceCalibrated, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.ShoulderRightSurfaceCalibrated, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.HandTipLeftSurface, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.HandTipRightSurface, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.TechnicalHipsMiddleAnatomic, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.TechnicalPointAnkleLeft, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.TechnicalPointAnkleRight, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.TechnicalFootCenterLeft, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.TechnicalFootCenterRight, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.TechnicalFootTipLeft, new PointRule { State = RuleKind.OverrideOnly });
		rules.Add(TrackingPointType.TechnicalFootTipRight, new PointRule { State = RuleKind.OverrideOnly });

		// Published only after every entry has been added.
		mRules = rules;
	}

	private Vector32 MeasureShoulderCenter(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		return Midpoint(TrackingPointType.ShoulderLeftAnatomic, TrackingPointType.ShoulderRightAnatomic, session);
	}

	private Vector32 MeasureHipCenter(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		return Midpoint(TrackingPointType.HipLeftAnatomic, TrackingPointType.HipRightAnatomic, session);
	}

	private Vector32 MeasureKneeCenter(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		return Midpoint(TrackingPointType.KneeLeftAnatomic, TrackingPointType.KneeRightAnatomic, session);
	}

	private Vector32 GetFloorOrigin(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		return mFloorOrigin;
	}

	private void AdjustSegmentAngle(IList<TrackedValue> values, ExerciseRecord exercise, int offset, bool transformed)
	{
		SegmentAngleAdjustments.AdjustLeft(values, exercise, offset, GetPrimaryTransform(), transformed);
	}

	private Vector32 MeasureHipLeftAnatomic(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		return ToDisplayValue(12, ScoringWeights.LeftShiftWeight, snapshot);
	}

	private Vector32 MeasureHeadTop(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		var head = FrameIndexer.GetProjectedPoint(snapshot, 3);
		var neck = FrameIndexer.GetProjectedPoint(snapshot, 2);

		Vector32? edge = EdgeTracer.FindEdgePoint(view, head);
		// Without an edge the tracked head joint minus DepthLowerWeight is used, and the next step
		// adds the same weight back as an offset, scaled by the scale factor over ScoreScale.
		var top = edge.HasValue ? edge.GetValueOrDefault() : FrameIndexer.GetTrackingPoint(snapshot, 3) - ScoringWeights.DepthLowerWeight;
		var display = ToDisplayValue(top, ScoringWeights.DepthLowerWeight);

		var headPosition = GetJointPosition(3, snapshot);
		var neckPosition = GetJointPosition(2, snapshot);
		// Head minus neck gives the direction of the line the display point is projected onto.
		var axis = headPosition - neckPosition;

		edge = EdgeTracer.SampleGradient(view, head, neck);
		// The gradient sample anchors the line, with the tracked head joint as fallback.
		var anchor = edge.HasValue ? edge.GetValueOrDefault() : FrameIndexer.GetTrackingPoint(snapshot, 3);

		var line = new Line3(axis, anchor);

		// When Line3 reports itself invalid the unprojected display point is returned.
		if (!line.IsValid)
		{
			return display;
		}

		return line.Project(ref display);
	}

	private Vector32 MeasureFrontCrossing(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		var head = FrameIndexer.GetProjectedPoint(snapshot, 3);
		var neck = FrameIndexer.GetProjectedPoint(snapshot, 2);

		// Passing true selects the front crossing; MeasureBackCrossing differs only by passing
		// false.
		Vector32? crossing = EdgeTracer.OffsetCrossing(view, head, neck, true);
		var position = crossing.HasValue ? crossing.GetValueOrDefault() : FrameIndexer.GetTrackingPoint(snapshot, 3);

		// A zero offset means only the primary and then the secondary transform apply.
		return ToDisplayValue(position, Vector32.Zero);
	}

	private Vector32 MeasureBackCrossing(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		var head = FrameIndexer.GetProjectedPoint(snapshot, 3);
		var neck = FrameIndexer.GetProjectedPoint(snapshot, 2);

		Vector32? crossing = EdgeTracer.OffsetCrossing(view, head, neck, false);
		var position = crossing.HasValue ? crossing.GetValueOrDefault() : FrameIndexer.GetTrackingPoint(snapshot, 3);

		return ToDisplayValue(position, Vector32.Zero);
	}

	private Vector32 GetReferenceOrigin(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		return mReferenceOrigin;
	}

	private static Vector32 MeasureNearDistance(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		// The tangent is sampled from projected joint 4 toward joint 8; MeasureFarDistance swaps
		// the two.
		Vector32? edge = EdgeTracer.SampleTangent(view, FrameIndexer.GetProjectedPoint(snapshot, 4), FrameIndexer.GetProjectedPoint(snapshot, 8));

		if (!edge.HasValue)
		{
			// The fallback is the raw tracking point, not passed through ToDisplayValue.
			return FrameIndexer.GetTrackingPoint(snapshot, 4);
		}

		return edge.GetValueOrDefault();
	}

	private static Vector32 MeasureFarDistance(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		Vector32? edge = EdgeTracer.SampleTangent(view, FrameIndexer.GetProjectedPoint(snapshot, 8), FrameIndexer.GetProjectedPoint(snapshot, 4));

		if (!edge.HasValue)
		{
			return FrameIndexer.GetTrackingPoint(snapshot, 8);
		}

		return edge.GetValueOrDefault();
	}

	private static Vector32 MeasureSegmentAngle(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		// Samples between projected joints 21 and 7; the right-side variant uses 23 and 11.
		Vector32? sample = EdgeTracer.SampleBetween(view, FrameIndexer.GetProjectedPoint(snapshot, 21), FrameIndexer.GetProjectedPoint(snapshot, 7));

		if (!sample.HasValue)
		{
			return FrameIndexer.GetTrackingPoint(snapshot, 21);
		}

		return sample.GetValueOrDefault();
	}

	private static Vector32 MeasureSegmentAngleAlt(TrackingSession session, StateSnapshot snapshot, TileView view)
	{
		Vector32? sample = EdgeTracer.SampleBetween(view, FrameIndexer.GetProjectedPoint(snapshot, 23), FrameIndexer.GetProjectedPoint(snapshot, 11));

		if (!sample.HasValue)
		{
			return FrameIndexer.GetTrackingPoint(snapshot, 23);
		}

		return sample.GetValueOrDefault();
	}

	/// <summary>
	/// Describes how a single tracking point is evaluated.
	/// </summary>
	private struct PointRule
	{
		/// <summary>
		/// OverrideOnly means value and state come only from the cache; no other value of State is
		/// checked anywhere here.
		/// </summary>
		public RuleKind State;

		/// <summary>
		/// Point types whose states combine into this one, resolved through the cache-aware
		/// EvaluateState overload.
		/// </summary>
		public TrackingPointType[] Dependencies;

		/// <summary>
		/// Indices into the snapshot's track states; null is skipped and an empty array gives
		/// Tracked.
		/// </summary>
		public int[] SourceIndices;

		public MeasureFunction Measure;

		/// <summary>
		/// Optional; when present, GetSeries runs it after evaluating a slice of sets.
		/// </summary>
		public SeriesAdjuster Adjust;

		public bool HasAdjust()
		{
			return Adjust != null;
		}
	}

	/// <summary>
	/// Edits values in place; offset is the exercise index of the first set in the list, and
	/// transformed is true when the primary transform was applied.
	/// </summary>
	private delegate void SeriesAdjuster(IList<TrackedValue> values, ExerciseRecord exercise, int offset, bool transformed);

	/// <summary>
	/// Receives the set's primary store as snapshot and its metrics tracker as view, as Measure
	/// passes them.
	/// </summary>
	private delegate Vector32 MeasureFunction(TrackingSession session, StateSnapshot snapshot, TileView view);
}
