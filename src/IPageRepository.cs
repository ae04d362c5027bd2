/// <summary>
/// Pages are available lazily through LazyValue or directly as a DataSeries.
/// </summary>
public interface IPageRepository
{
    LazyValue<DataSeries<Point2D>> GetPagesAsync();
    DataSeries<Point2D> GetSeries();
    FrameRange GetPageSettings();
}
