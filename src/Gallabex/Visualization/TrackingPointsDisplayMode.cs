namespace Gallabex.Visualization
{
    /// <summary>
    /// How the tracking points are drawn: not at all, as spheres at the current position, with the
    /// trajectory before the frame, or with the whole trajectory. The order is the order in which
    /// the toggle command cycles through them.
    /// </summary>
    public enum TrackingPointsDisplayMode
    {
        None,
        CurrentPosition,
        BeforeTrajectory,
        WholeTrajectory,
    }
}
