/// <summary>
/// Workspace context with Start, Stop and a RunAsync that takes one flag and produces a
/// ReportFactory, plus paired add and remove subscriptions for finished, progress and
/// buffer-changed events. It also exposes the record, settings, page count, capture info and three
/// TrackingSession buffers: primary, secondary and overlay.
/// </summary>
internal interface IScanSession : IWorkspaceContext
{
    Gallabex.CapturedData.Record GetRecord();
    void AddFinishedHandler(System.EventHandler handler);
    void RemoveFinishedHandler(System.EventHandler handler);
    void Start();
    void Stop();
    System.Threading.Tasks.Task<ReportFactory> RunAsync(System.Boolean flag);
    ExerciseRecord GetSettings();
    void AddProgressHandler(System.EventHandler handler);
    void RemoveProgressHandler(System.EventHandler handler);
    System.Int32 GetPageCount();
    TrackingSession GetPrimaryBuffer();
    TrackingSession GetSecondaryBuffer();
    TrackingSession GetOverlayBuffer();
    void AddBufferChangedHandler(System.EventHandler handler);
    void RemoveBufferChangedHandler(System.EventHandler handler);
    ScenePresenter GetCaptureInfo();
}
