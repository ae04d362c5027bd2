/// <summary>
/// A series of 2D points, available lazily through LazyValue or directly as a DataSeries.
/// </summary>
public interface IPointSeriesSource
{
    LazyValue<DataSeries<Point2D>> GetLazySeries();
    DataSeries<Point2D> GetSeries();
    FrameRange GetFrameRange();
}
