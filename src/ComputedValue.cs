/*
 * Turns a delegate into a CompositeMeasure whose CreateValue just invokes it. The constructors
 * differ only in how many ExerciseBase dependencies they pass on to the base.
 */
using System;

internal sealed class ComputedValue<T0> : CompositeMeasure<T0>
{
	private Func<T0> compute;

	public ComputedValue(string key, Func<T0> compute)
		: base(key)
	{
		this.compute = compute;
	}

	public ComputedValue(string key, Func<T0> compute, ExerciseBase dependency)
		: base(key, dependency)
	{
		this.compute = compute;
	}

	public ComputedValue(string key, Func<T0> compute, ExerciseBase first, ExerciseBase second)
		: base(key, first, second)
	{
		this.compute = compute;
	}

	protected override T0 CreateValue()
	{
		return compute();
	}
}
