/*
 * Assembles a SceneInputState. BuildPipeline stores the control as the session and, when asked,
 * adds a mouse service plus a StageWrapper step. Further steps join through AttachStep, which
 * chains them onto the camera controller. VisualHost lets a single DrawingVisual be placed as a
 * UIElement.
 */
using System;
using System.Windows;
using System.Windows.Media;

public static class PipelineExtensions
{
    public static SceneInputState BuildPipeline(this App.Views.RenderUserControl value, bool withMouse)
    {
        var state = new SceneInputState();
        state.SetSession(value);

        if (withMouse)
        {
            var mouse = new MouseService(value);
            state.SetMouseService(mouse);
            AttachStep(state, new StageWrapper(mouse));
        }

        return state;
    }

    public static SceneInputState ApplyDefaults(this SceneInputState value)
    {
        AttachStep(value, new RenderingHost(false));
        return value;
    }

    public static SceneInputState ApplyStrictDefaults(this SceneInputState value)
    {
        AttachStep(value, new RenderingHost(true));
        return value;
    }

    public static SceneInputState AttachStep(this SceneInputState value, IAnnotationTarget step)
    {
        // The first step is stored as it is. Each later step is paired with the existing
        // controller, so attaching A, B, then C yields ForwardingPair(ForwardingPair(A, B), C).
        step = value.GetCameraController() == null ? step : new ForwardingPair(value.GetCameraController(), step);
        value.SetCameraController(step);
        return value;
    }
}

public sealed class VisualHost : UIElement
{

    readonly VisualCollection children;

    public VisualHost(DrawingVisual value)
    {
        children = new VisualCollection(this);

        children.Add(value);
    }

    protected override int VisualChildrenCount
    {
        get => children.Count;
    }

    protected override Visual GetVisualChild(int index)
    {
        // Only index 0 is valid, since the constructor adds exactly one child.
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException();
        }

        if (index >= children.Count)
        {
            throw new ArgumentOutOfRangeException();
        }

        return children[index];
    }
}
