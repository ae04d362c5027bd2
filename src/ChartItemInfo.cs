public sealed class ChartItemInfo
{
    private readonly int index;
    private readonly System.Collections.Generic.IReadOnlyList<TrackingSession> items;
    private readonly TrackingSession item;
    private readonly PostureSnapshot owner;
    private readonly ReportState context;
    public ChartItemInfo(ExerciseRecord record, int index, PostureSnapshot owner)
    {
        this.index = index;
        this.owner = owner;
        this.context = record.GetSource();
        this.items = record.GetSets();
        // index must lie within the record's sets. The item is picked once here.
        this.item = record.GetSets()[index];
    }
    public int GetIndex()
    {
        return index;
    }
    public System.Collections.Generic.IReadOnlyList<TrackingSession> GetItems()
    {
        return items;
    }
    public TrackingSession GetItem()
    {
        return item;
    }
    public StateSnapshot GetItemShape()
    {
        return GetItem().GetPrimaryStore();
    }
    public TileView GetItemStyle()
    {
        return GetItem().GetMetricsTracker();
    }
    public PostureSnapshot GetOwner()
    {
        return owner;
    }
    public ReportState GetContext()
    {
        return context;
    }
}
