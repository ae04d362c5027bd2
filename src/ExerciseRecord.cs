/*
 * Holds one exercise's ordered tracking sessions together with the ReportState they came from and
 * its settings: id, weight, mode, repeat count and a set of failure reasons. Sessions are only
 * appended, and GetSets and GetFailureReasons hand out the live collections rather than copies.
 * Clone builds a new record with the same source and calls CopyTo, which deep-copies each session
 * through CloneSession and copies the remaining settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using Gallabex.BaseDataTypes;

public sealed class ExerciseRecord : ICloneable
{
	#region Private Fields

	private readonly ReportState rezultat;

	private readonly List<TrackingSession> dots;

	private ExerciseId vezbaId;

	private double mirenjeNezasicenosti;

	private ExerciseMode mode;

	private int repeatCount = 1;

	private readonly HashSet<ExerciseFailureReason> moguciRazlozi = new HashSet<ExerciseFailureReason>();

	#endregion

	#region Constructor

	/// <summary>
	/// s only sets the initial list capacity; the source is kept as given and never replaced.
	/// </summary>
	public ExerciseRecord(ReportState rezultat, int s = 512)
	{
		this.rezultat = rezultat;
		dots = new List<TrackingSession>(s);
	}

	#endregion

	#region Public Methods

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ReportState GetSource() { return rezultat; }

	/// <summary>
	/// The read-only view still reflects later AddSet calls.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public IReadOnlyList<TrackingSession> GetSets() { return dots; }

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetSetCount() { return dots.Count; }

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool IsEmpty() { return dots.Count == 0; }

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public BodyModelDescriptor GetCurrentKey() { return rezultat.GetProvider(); }

	public ExerciseId GetExerciseId() { return vezbaId; }

	public void SetExerciseId(ExerciseId v) { vezbaId = v; }

	public double Weight { get => mirenjeNezasicenosti; set => mirenjeNezasicenosti = value; }

	/// <summary>
	/// The rate is intervals per second between the first and last session: five sets with elapsed
	/// times 0 s and 8 s give 4 / 8 = 0.5. Fewer than two sets, or a last time not after the first,
	/// give null.
	/// </summary>
	public double? ComputeRate()
	{
		if (GetSetCount() < 2)
			return null;
		var vreme0 = dots.First().GetElapsed();
		var vreme1 = dots.Last().GetElapsed();
		var dt = (vreme1 - vreme0).TotalSeconds;
		if (dt < double.Epsilon)
			return null;
		return (GetSetCount() - 1) / dt;
	}

	public void AddSet(TrackingSession i) => dots.Add(i);

	public void AddSets(IEnumerable<TrackingSession> loc) { foreach (var i in loc) dots.Add(i); }

	public ExerciseMode GetExerciseMode() { return mode; }

	public void SetExerciseMode(ExerciseMode v) { mode = v; }

	public int GetRepeatCount() { return repeatCount; }

	public void SetRepeatCount(int v) { repeatCount = v; }

	public HashSet<ExerciseFailureReason> GetFailureReasons() { return moguciRazlozi; }

	#endregion

	#region ICloneable

	[Pure]
	public ExerciseRecord Clone()
	{
		var newRecord = new ExerciseRecord(rezultat, GetSetCount());
		CopyTo(newRecord);
		return newRecord;
	}

	object ICloneable.Clone() { return Clone(); }

	public void CopyTo(ExerciseRecord klon)
	{
		// The target's sessions and failure reasons are cleared first so it ends as a copy rather
		// than a merge. Its own source is left unchanged because that field is readonly.
		klon.dots.Clear();
		foreach (var i in dots)
			klon.dots.Add(i.CloneSession());
		klon.SetExerciseId(GetExerciseId());
		klon.Weight = Weight;
		klon.SetExerciseMode(GetExerciseMode());
		klon.SetRepeatCount(GetRepeatCount());
		klon.GetFailureReasons().Clear();
		klon.GetFailureReasons().UnionWith(GetFailureReasons());
	}

	#endregion
}
