/*
 * Lazily computes a value of type T by passing the stored exercise tracking input and a result
 * context to HandlerRegistry's handler for T. Process stores the cache in that context's Payload,
 * so the handler sees whatever cache was last given.
 */
using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

public class ExerciseSource<T> : LazyValue<T>
{
	private ExerciseTrackingBase _calcBase;
	protected ResultBase context;

	public ExerciseSource(string name, ExerciseTrackingBase calcInput, ResultBase parameters) : base(name)
	{
		SetSource(calcInput);
		this.context = parameters;
	}

	public ExerciseSource(string name, ExerciseTrackingBase calcInput) : base(name)
	{
		SetSource(calcInput);
		this.context = new ResultBase();
	}

	public override ExerciseId GetExerciseId() { return GetSource().exerciseId; }

	public override IReadOnlyList<TrackingPointType> GetTrackingPoints() { return GetSource().GetTrackingPointTypes(); }

	public ExerciseTrackingBase GetSource()
	{
		return _calcBase;
	}

	private void SetSource(ExerciseTrackingBase calcInput)
	{
		_calcBase = calcInput;
	}

	protected override T CreateValue()
	{
		return HandlerRegistry<T>.Invoke(GetSource(), this.context);
	}

	public override void Process(ExerciseDataCache cache) { this.context.Payload = cache; }
}
