using PdfSharp.Drawing;
using System;
using System.Windows.Media;
using System.Windows.Threading;

/// <summary>
/// Helpers for rendering posture visualizations.
/// </summary>
internal static class RenderHelpers
{
    /// <summary>
    /// Creates a playback session for the frames of an exercise, or shows its first frame when no dispatcher is available.
    /// </summary>
    public static PostureFramePlayer CreateFrameSession(PostureViewScene scene, ExerciseRecord exercise, AssessmentSession session) 
    {
        var range = session.GetDataSource().GetFrameRange(exercise); //Get the frame range of the exercise

        // Callers must handle null; an empty range yields no player and leaves the scene
        // untouched.
        if (range.IsEmpty())
        {
            // Impossible to visualize without frames.
            return null;     
        }

        // The bundle may be null, so both the tracked points and the ordered results can reach
        // Create as null.
        var trackedPoints = session.GetBundle()?.GetTrackedPoints(exercise.GetExerciseId()); //Get the tracked points of the exercise

        var sequence = PostureFrameSequence.Create(exercise, session.GetProcessor(), trackedPoints, session.GetBundle()?.GetOrderedResults(exercise.GetExerciseId()));
        var dispatcher = ServiceProviderExtensions.ResolveService<Dispatcher>(session.GetServices());

        // Without a dispatcher the first frame is still shown, yet null is returned as in the
        // empty-range case, so null does not mean nothing was displayed.
        if (dispatcher != null)
        {
            // Create the playback session
            return new PostureFramePlayer(exercise, range, scene, sequence, dispatcher);
        }
        else
        {
            // Show the first frame only
            scene.LoadSession(exercise);
            
            var snapshot = sequence.BuildFrame(range.StartFrame);

            scene.FrameToDisplay = new ChartItemInfo(exercise, range.StartFrame, snapshot);

            return null;
        }
    }

    /// <summary>
    /// Draws an image.
    /// </summary>
    public static DrawingImage CreateDrawingImage(Action<DrawingContext> draw) 
    {
        var group = new DrawingGroup();

        // Drawing commands reach the group only when the context is closed, so the group must not
        // be wrapped until the using block ends.
        using(var context = group.Open()) // Create a temporary DrawingContext that can be used to draw content into the DrawingGroup.
        { 
            draw(context);
        }
        var image = new DrawingImage(group);

        return image;
    }

    /// <summary>
    /// Draws a page layout scaled and centered into a drawing context.
    /// </summary>
    public static void DrawScaledRectangle(this DrawingContext context, IPageLayout layout, double scale) 
    {
        var size = layout.ToXSize();
        // Centres the scaled page. With a 600x800 page and scale 0.5, the target is (150, 200,
        // 300, 400); with scale 1 it is the full page.
        var target = new XRect(size.Width * (1.0 - scale) / 2.0, size.Height * (1.0 - scale) / 2.0, size.Width * scale, size.Height * scale);

        // PDFsharp 6 draws into PDF only, so the page is rasterized into the drawing; the
        // image spans the whole page size rather than only the fitted content.
        ImageWriter.DrawInto(context, size, graphics => layout.DrawFitted(graphics, target, true));
    }
}
