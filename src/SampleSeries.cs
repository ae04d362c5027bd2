/*
 * Produces a series of X offsets from the source's first point, keyed exactly like the source
 * series.
 */
using System.Linq;

public sealed class SampleSeries : CompositeMeasure<DataSeries<double>>
{
    protected readonly IPointSeriesSource Source;

    public SampleSeries(string name, IPointSeriesSource source) : base(name, (ExerciseBase)source.GetLazySeries())
    {
        Source = source;
    }

    protected override DataSeries<double> CreateValue()
    {
        // An empty source gives an empty value list, since the lambda never reads first.
        var first = Source.GetSeries().GetValues().FirstOrDefault();
        var values = Source.GetSeries().GetValues().Select(point => point.X - first.X).ToList();
        return new DataSeries<double>(Source.GetSeries().GetKeys(), values);
    }
}
