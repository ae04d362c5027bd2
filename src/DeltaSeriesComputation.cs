/*
 * Rebases a trajectory series so every value is its Y minus the first point's Y, reusing the
 * source keys unchanged.
 */
using System.Linq;

internal sealed class DeltaSeriesComputation : CompositeMeasure<DataSeries<double>>
{
    protected readonly TrajectorySeries source;

    public DeltaSeriesComputation(string key, TrajectorySeries source) : base(key, source)
    {
        this.source = source;
    }

    protected override DataSeries<double> CreateValue()
    {
        var baseline = source.Value.GetValues().FirstOrDefault();

        // Example: Ys 5, 7, 4 give 0, 2, -1.
        var x = source.Value.GetValues().Select(_ => _.Y - baseline.Y).ToList();

        return new DataSeries<double>(source.Value.GetKeys(), x);
    }
}
