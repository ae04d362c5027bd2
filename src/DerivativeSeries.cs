/*
 * Builds a rate-of-change series for the X coordinate of a trajectory, giving one value for each
 * consecutive pair of samples and stamping it at the midpoint between their two times.
 */
using Gallabex.PostureAssessment;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class DerivativeSeries : CompositeMeasure<DataSeries<double>>
{
    protected readonly TrajectorySeries Source;

    public DerivativeSeries(string name, TrajectorySeries source) : base(name, source)
    {
        Source = source;
    }

    protected override DataSeries<double> CreateValue()
    {
        var times = Source.Value.GetKeys();
        var points = Source.Value.GetValues();

        // With fewer than two samples the loop never runs, so the result is an empty series.
        int capacity = Math.Max(1, times.Count - 1);

        var midTimes = new List<double>(capacity);
        var rates = new List<double>(capacity);
        for (int i = 1; i < times.Count; i++)
        {
            var t2 = (times[i] + times[i - 1]) / 2;
            var dz = points[i].X - points[i - 1].X;

            var d = times[i] - times[i - 1];
            double v;
            // When a pair's time spacing is zero or negative, its rate is set to 0. For example,
            // times 1.0 and 1.5 with X values 2 and 3 give a rate of 2 at time 1.25.
            if (d > double.Epsilon)
            {
                v = dz / d;
            }
            else
            {
                v = 0;
            }

            midTimes.Add(t2);
            rates.Add(v);
        }
        var result = new DataSeries<double>(midTimes, rates);
        return result;
    }
}
