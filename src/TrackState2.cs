public enum TrackState2
{
    /// <summary>
    /// Unknown comes first, so a default TrackState2 is Unknown.
    /// </summary>
    Unknown,
    Accepted,
    Rejected
}
