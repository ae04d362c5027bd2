public enum TrackState
{
    Unknown,
    Accepted,
    Rejected
}
