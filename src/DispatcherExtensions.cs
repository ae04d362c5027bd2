using System.Windows.Threading;

/// <summary>
/// Collection of dispatcher helpers.
/// </summary>
public static class DispatcherExtensions
{
    /// <summary>
    /// Invokes a synchronized action.
    /// </summary>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="task">The task.</param>
    /// <param name="priority">The priority.</param>
    public static void InvokeOnDispatcher(this
        Dispatcher dispatcher, System.Action task,
        DispatcherPriority priority)
    {
        // Blocks the caller until the task has run on the dispatcher thread. Exceptions from the
        // task surface here.
        dispatcher.Invoke(task, priority);
    }

    /// <summary>
    /// Invokes an asynchronous action.
    /// </summary>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="task">The task.</param>
    /// <param name="priority">The priority.</param>
    public static void BeginInvokeOnDispatcher(this
        Dispatcher dispatcher, System.Action task,
        DispatcherPriority priority)
    {
        // Returns at once. The task is queued at the given priority and runs later on the
        // dispatcher thread.
        dispatcher.BeginInvoke(task, priority);
    }

    /// <summary>
    /// Invokes an action as a form of a timer.
    /// </summary>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="task">The task.</param>
    /// <param name="dueTime">The due time.</param>
    /// <param name="priority">The priority.</param>
    public static void InvokeAfterDelay(this 
        Dispatcher dispatcher, System.Action task,
        System.TimeSpan dueTime, DispatcherPriority priority)
    {
        // The timer ticks on the dispatcher's thread after dueTime. A started DispatcherTimer is
        // kept alive by its dispatcher, so no reference is held.
        var t = new DispatcherTimer(dueTime, priority, 
            (x, y) => DispatchTask((DispatcherTimer)x, task),
            dispatcher);
        t.Start();
    }

    private static void DispatchTask(
        DispatcherTimer source, System.Action task)
    {
        // Stopping first makes the timer one-shot. The task never repeats, even if it throws.
        source.Stop();
        task();
    }
}
