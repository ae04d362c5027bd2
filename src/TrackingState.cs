/// <summary>
/// Tracking quality in four levels, from NotTracked at zero to Warning at three, each with a
/// display description; NotTracked's is a dash.
/// </summary>
public enum TrackingState : System.Int32
{
    [System.ComponentModel.Description("-")]
    NotTracked = 0,
    [System.ComponentModel.Description("Inferred")]
    Inferred = 1,
    [System.ComponentModel.Description("Tracked")]
    Tracked = 2,
    [System.ComponentModel.Description("Warning")]
    Warning = 3,
}
