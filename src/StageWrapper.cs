/// <summary>
/// Pipeline step that owns the scene's mouse service: when the scene is taken off the pipeline,
/// the service is disposed and stops listening to the surface's mouse events.
/// </summary>
public sealed class StageWrapper : IAnnotationTarget
{
    private readonly MouseService mouse;

    public StageWrapper(MouseService mouse)
    {
        this.mouse = mouse;
    }

    public void AddAnnotation(SceneBase scene)
    {
    }

    public void RemoveAnnotation(SceneBase scene)
    {
        mouse.Dispose();
    }
}
