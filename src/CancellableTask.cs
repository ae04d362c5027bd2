using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

// Support code for diffirent threading and state utilities.

// Allows waiting for values to occur
internal sealed class CancellableTask<T> : IDisposable
{
    /// <summary>
    /// Called once per StartAsync with the shared token. The producer must observe the token
    /// itself, because cancelling only requests a stop.
    /// </summary>
    readonly Func<CancellationToken, Task<T>> m_produceTask;
    readonly CancellationTokenSource m_cancellationSource;
    /// <summary>
    /// Manual reset: once set, every waiter passes at once, including waiters that arrive later.
    /// </summary>
    readonly ManualResetEvent m_completedEvent;
    Task<T> m_task;
    /// <summary>
    /// Written only after the producer has finished, so it reads false while the producer is
    /// running.
    /// </summary>
    bool m_cancelled;

    public CancellableTask( Func<CancellationToken, Task<T>> produceTask )
    {
        m_produceTask     = produceTask;
        m_cancellationSource = new CancellationTokenSource();
        m_completedEvent = new ManualResetEvent(false);
    }

    public void Dispose()
    {
        // Also true before StartAsync runs. A later start then skips the producer and completes
        // with default(T).
        if (!IsDone())
            Cancel();

        // StartAsync and WaitForCompletion both catch ObjectDisposedException, so disposing while
        // they are pending ends them without throwing.
        m_completedEvent.Dispose();
    }

    // True of the produce task has been started.
    public bool HasTask()
    {
        return m_task != null;
    }

    // True if the produce task has been started and is still running.
    public bool IsRunning()
    {
        return HasTask() ? !m_task.IsCompleted : false;
    }

    // True if the producer has completed
    public bool IsDone()
    {
        return HasTask() ? m_task.IsCompleted : false;
    }

    // True if the producer has run to completion -without- being cancelled.
    public bool HasSucceeded()
    {
        // Counts as not succeeded if cancellation was requested, even when the producer ignored
        // the token and finished normally.
        return HasTask() && !WasCancelled() ? m_task.Status == TaskStatus.RanToCompletion : false;
    }

    // True if the producer has been cancelled
    public bool WasCancelled()
    {
        return m_cancelled;
    }

    // Set when the producer has finished, telling whether it was cancelled.
    void SetCancelled( bool V )
    {
        m_cancelled = V;
    }

    // True if the task has completed as faulted
    public bool HasFaulted()
    {
        return HasTask() ? m_task.IsFaulted : false;
    }

    // Return the task value
    public T GetResult()
    {
        // default(T) covers not started, cancelled and faulted alike.
        if (!HasSucceeded())
            return default(T);
        return m_task.Result;
    }

    // Fetch the outcomes
    public AggregateException GetException()
    {
        return !HasFaulted() ? null : m_task.Exception;
    }

    public Exception GetInnerException()
    {
        return !HasFaulted() ? null : m_task.Exception.InnerException;
    }

    public IReadOnlyList<Exception> GetInnerExceptions()
    {
        return !HasFaulted() ? null : m_task.Exception.InnerExceptions;
    }

    // Start the anchor. Call from the anchor thread.
    public async Task StartAsync( bool ConfigureAwait )
    {
        // Start it
        m_task = m_cancellationSource.IsCancellationRequested ?
                            Task.FromResult(default(T)) : m_produceTask(m_cancellationSource.Token);

        // Wait for the production to complete. When it does, signal the event.
        try {
            // Faults and cancellation are swallowed here. A fault stays readable through
            // GetException.
            await m_task.ConfigureAwait(ConfigureAwait);
        }
        catch {}

        // Must come before the event is set, so that woken waiters see the final state.
        SetCancelled(m_task.IsCanceled || m_cancellationSource.IsCancellationRequested);
        // The event may already have been disposed.
        try {
            m_completedEvent.Set ();
        } catch (ObjectDisposedException) {}
    }

    // Cancel the product - call only to force exit
    public void Cancel()
    {
        m_cancellationSource.Cancel();
    }

    // Wait for the value to be ready - call from the client thread. Returns at once if the producer
    // has already completed.
    public async Task StartAndWaitAsync( bool ConfigureAwait, CancellationToken CancellationToken )
    {
        // Task.Run keeps the blocking poll off the caller's thread. A wait begun before StartAsync
        // lasts until the producer finishes.
        if ( !IsDone() )
            await Task.Run( () => WaitForCompletion( CancellationToken ) ).ConfigureAwait( ConfigureAwait );
    }

    // Poll the completion event until it is set or the wait is cancelled.
    void WaitForCompletion( CancellationToken CancellationToken )
    {
        try {
            // Checks the wait token every 100 ms, so a cancelled wait throws
            // OperationCanceledException within about that time. A disposed event ends the wait
            // silently.
            while ( !m_completedEvent.WaitOne( 100 ) )
            {
                CancellationToken.ThrowIfCancellationRequested();
            }
        } catch (ObjectDisposedException) {}
    }
}
