/// <summary>
/// Accepts and drops SceneBase annotations through paired add and remove calls.
/// </summary>
public interface IAnnotationTarget
{
    void AddAnnotation(SceneBase scene);
    void RemoveAnnotation(SceneBase scene);
}
