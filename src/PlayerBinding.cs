using System;

/// <summary>
/// Base for controls tied to a scan session. It turns the session's finished, progress and
/// buffer-changed events into overridable hooks that derived classes fill in.
/// </summary>
internal class PlayerBinding : ControlHost
{
    protected readonly IScanSession player;

    public PlayerBinding(string name, IScanSession session) : base(name, session)
    {
        player = session;
        session.AddFinishedHandler(OnSessionFinished);
        session.AddProgressHandler(OnSessionProgress);
        session.AddBufferChangedHandler(OnBufferChanged);
    }

    public override void Dispose()
    {
        player.RemoveFinishedHandler(OnSessionFinished);
        player.RemoveProgressHandler(OnSessionProgress);
        player.RemoveBufferChangedHandler(OnBufferChanged);
    }

    public ScenePresenter Scene
    {
        get { return player.GetCaptureInfo(); }
    }

    /// <summary>
    /// Finishing runs all three hooks, in the order completed, refresh, update.
    /// </summary>
    private void OnSessionFinished(object sender, EventArgs e)
    {
        OnCompleted();
        OnRefresh();
        OnUpdate();
    }

    protected virtual void OnCompleted()
    {
    }

    /// <summary>
    /// Progress runs refresh then update; a buffer change runs only update.
    /// </summary>
    private void OnSessionProgress(object sender, EventArgs e)
    {
        OnRefresh();
        OnUpdate();
    }

    protected virtual void OnRefresh()
    {
    }

    private void OnBufferChanged(object sender, EventArgs e)
    {
        OnUpdate();
    }

    protected virtual void OnUpdate()
    {
    }
}
