/// <summary>
/// Pairs a TrackingState with the FootCluster held in Source.
/// </summary>
internal struct StatusPair
{
    public TrackingState State;
    public FootClusterFactory.FootCluster Source;
}
