/// <summary>
/// One sample of an exported time series: the time in milliseconds and the exported value.
/// </summary>
internal struct SidedDoubleExportObject
{
    public int Time;
    public object Value;
}
