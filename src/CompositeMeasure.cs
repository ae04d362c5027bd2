/*
 * Lazily computed measure built from one or more child exercises. The constructors fill the parts
 * list, and tracking points, processing and reset are passed on to every child in list order.
 */
using System.Collections.Generic;
using Gallabex.PostureAssessment.TrackingPoints;
using Gallabex.BaseDataTypes;

public abstract class CompositeMeasure<T0> : LazyValue<T0>
{
	protected List<ExerciseBase> parts;

	public CompositeMeasure(string value) : base(value)
	{
		this.parts = new List<ExerciseBase>();
	}

	public CompositeMeasure(string name, ExerciseBase s) : base(name)
	{
		this.parts = new List<ExerciseBase>
		{
			s
		};
	}

	public CompositeMeasure(string name, ExerciseBase s0, ExerciseBase s1) : base(name)
	{
		this.parts = new List<ExerciseBase>
		{
			s0,
			s1
		};
	}

	public override ExerciseId GetExerciseId()
	{
		// Takes the id from the first part only. With the name-only constructor the list is empty
		// and this indexing throws ArgumentOutOfRangeException.
		return this.parts[0].GetExerciseId();
	}

	public override IReadOnlyList<TrackingPointType> GetTrackingPoints()
	{
		ExerciseBase childState = null;
		List<TrackingPointType> list = new List<TrackingPointType>();
		foreach (ExerciseBase part in this.parts)
		{
			childState = part;
			// Lists are concatenated without removing duplicates, so a point shared by two parts
			// appears twice.
			list.AddRange(childState.GetTrackingPoints());
		}
		return list;
	}

	public override void Process(ExerciseDataCache cs)
	{
		foreach (ExerciseBase part in this.parts)
		{
			part.Process(cs);
		}
	}

	public override void Reset()
	{
		// The base reset runs before the children are reset.
		base.Reset();
		foreach (ExerciseBase part in this.parts)
		{
			part.Reset();
		}
	}
}
