public sealed class ForwardingPair : IAnnotationTarget
{
    private readonly IAnnotationTarget first;
    private readonly IAnnotationTarget second;

    public ForwardingPair(IAnnotationTarget first, IAnnotationTarget second)
    {
        this.first = first;
        this.second = second;
    }

    public void AddAnnotation(SceneBase scene)
    {
        // The first target is annotated before the second, and if the first call throws, the
        // second target is never reached.
        first.AddAnnotation(scene);
        second.AddAnnotation(scene);
    }

    public void RemoveAnnotation(SceneBase scene)
    {
        // Removal reverses AddAnnotation's order, so the second target's annotation comes off
        // before the first's.
        second.RemoveAnnotation(scene);
        first.RemoveAnnotation(scene);
    }
}
