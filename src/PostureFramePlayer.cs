using System.Windows.Threading;

/// <summary>
/// Steps through the frames of an exercise and pushes each one to the scene on the dispatcher at
/// Render priority.
/// </summary>
public sealed class PostureFramePlayer: PeriodicTicker {
  private readonly ExerciseRecord exercise;
  private readonly PostureViewScene scene;
  private readonly PostureFrameSequence frames;
  public PostureFramePlayer(ExerciseRecord a, FrameRange s, PostureViewScene @as, PostureFrameSequence by, Dispatcher @do)
    : base(s.EndFrame - 1, a.Weight, @do, s.StartFrame, -1, DispatcherPriority.Render) {
    exercise = a;
    scene = @as;
    frames = by;
    // The scene receives the exercise before any tick can set a frame from it.
    @as.LoadSession(a);
  }
  /// <summary>
  /// A negative index clears the displayed frame instead of building one. The base tick runs only
  /// after the scene has been updated.
  /// </summary>
  protected override void OnTicked() {
    if (GetCurrentIndex() >= 0) {
      PostureSnapshot a = frames.BuildFrame(GetCurrentIndex());
      scene.FrameToDisplay = new ChartItemInfo(exercise, GetCurrentIndex(), a);
    }
    else {
      scene.FrameToDisplay = null;
    }
    base.OnTicked();
  }
}
