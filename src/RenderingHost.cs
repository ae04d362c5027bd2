/*
 * Renders one attached scene from the WPF per-frame event: attaching subscribes to
 * CompositionTarget.Rendering, detaching unsubscribes, and each frame renders either
 * unconditionally or only when NeedsRender is set.
 */
using System;
using System.Windows.Media;

public sealed class RenderingHost : IAnnotationTarget
{
    private SceneBase scene;
    private bool alwaysRender;
    public RenderingHost(bool alwaysRender = false)
    {
        this.alwaysRender = alwaysRender;
    }

    public void AddAnnotation(SceneBase target)
    {
        // Only one scene may be attached at a time, so a second attach throws before subscribing
        // twice.
        if ((object)scene != null)
            throw new InvalidOperationException(StringTable.Resolve(1922780558));
        scene = target;
        CompositionTarget.Rendering += OnRendering;
        return;
    }

    public void RemoveAnnotation(SceneBase target)
    {
        // Only the currently attached scene can be detached.
        if ((object)target != (object)scene)
            throw new ArgumentOutOfRangeException(StringTable.Resolve(1922780619));
        CompositionTarget.Rendering -= OnRendering;
        scene = null;
        return;
    }

    private void OnRendering(object sender, EventArgs e)
    {
        // With alwaysRender false, frames are skipped unless the scene asks to be redrawn.
        if (!alwaysRender)
        {
            if (!scene.NeedsRender)
                return;
        }

        scene.Render();
        return;
    }
}
