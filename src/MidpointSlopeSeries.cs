/*
 * Turns the source trajectory into a series of slopes. For each adjacent pair of samples, it pairs
 * the midpoint of their keys with the change in X per change in key.
 */
using System;
using System.Collections.Generic;

public sealed class MidpointSlopeSeries : CompositeMeasure<DataSeries<double>>
{
	protected readonly TrajectorySeries source;

	public MidpointSlopeSeries(string n, TrajectorySeries s) : base(n, (ExerciseBase)s)
	{
		this.source = s;
	}

	protected override DataSeries<double> CreateValue()
	{
		IReadOnlyList<double> heights = this.source.Value.GetKeys();
		IReadOnlyList<Point2D> points = this.source.Value.GetValues();
		// Sets capacity only. With zero or one sample the loop never runs and the result is an
		// empty series.
		int num = Math.Max(1, heights.Count - 1);
		List<double> list = new List<double>(num);
		List<double> list2 = new List<double>(num);
		for (int i = 1; i < heights.Count; i++)
		{
			double num2 = (heights[i] + heights[i - 1]) / 2.0;
			double num3 = points[i].X - points[i - 1].X;
			double num4 = heights[i] - heights[i - 1];
			// Equal or decreasing keys give 0 instead of a division. For example, keys 2 and 4
			// with X 1 and 5 give key 3 and slope 2.
			double value = (num4 > double.Epsilon) ? (num3 / num4) : 0.0;
			list.Add(num2);
			list2.Add(value);
		}
		return new DataSeries<double>(list, list2);
	}
}
