using System;
using System.Collections.Concurrent;
using System.Threading;


/// <summary>
/// Document writer that forwards text to an inner writer on a background thread, so that
/// writing never blocks the calling thread.
/// </summary>
internal sealed class AsyncLogWriter : IDocumentWriter, IDisposable
{
    /// <summary>
    /// Volatile so that a Dispose on one thread is seen by WriteTo on another.
    /// </summary>
    private volatile bool isDisposed;
    private readonly IDocumentWriter innerWriter;
    private readonly Thread writerThread;
    private TimeSpan flushInterval;

    private readonly ConcurrentQueue<string> textQueue = new ConcurrentQueue<string>();

    private readonly ManualResetEvent quitEvent = new ManualResetEvent(false);
    private readonly AutoResetEvent flushRequestedEvent = new AutoResetEvent(false);
    private readonly ManualResetEventSlim flushedEvent = new ManualResetEventSlim(false);
    private readonly ManualResetEvent textEnqueuedEvent = new ManualResetEvent(false);

    private LockedValue2<TimeSpan> flushIntervalSnapshot = new LockedValue2<TimeSpan>(TimeSpan.Zero);

    /// <summary>
    /// Creates a non-blocking writer from an existing concrete writer.
    /// </summary>
    /// <param name="innerWriter">The concrete writer to use for the actual writing.</param>
    public AsyncLogWriter(IDocumentWriter innerWriter)
    {
        this.innerWriter = innerWriter;

        // Don't start this thread until all members have been initialized.
        writerThread = new Thread(RunWriterThread)
        {
            Name = "Visualization sound playback thread",
            IsBackground = true,    // Don't let the app wait for this thread when exiting.
            Priority = ThreadPriority.BelowNormal
        };
        // Started last, after every field above is assigned, because the thread reads them
        // straight away.
        writerThread.Start();
    }

    public void Dispose()
    {
        // No effect if already disposed
        if (isDisposed) return;
        // Set before the thread is stopped so WriteTo rejects new text from here on.
        isDisposed = true;

        // Shut the writer thread down so we can cleanup.
        quitEvent.Set();

        // Ensure the thread quits
        try
        {
            if (writerThread.IsAlive)
            {
                // Join has no timeout, so Dispose blocks until the thread finishes its current
                // batch and sees the quit event.
                writerThread.Join();
            }
        }
        catch (ThreadStateException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }

        // Cleanup members
        innerWriter.Dispose();
        quitEvent.Dispose();
        flushRequestedEvent.Dispose();
        flushedEvent.Dispose();
        textEnqueuedEvent.Dispose();

        // Clear the queue so we don't try to write anything more.
        string _;
        // Runs only after the thread has stopped, so anything still queued is dropped unwritten.
        while (textQueue.TryDequeue(out _))
        {
        }
    }

    /// <summary>
    /// Interval after which queued text is written out and the inner writer is flushed.
    /// </summary>
    public TimeSpan GetFlushInterval()
    {
        return flushInterval;
    }

    /// <summary>
    /// Sets the interval after which queued text is written out and the inner writer is flushed.
    /// </summary>
    public void SetFlushInterval(TimeSpan value)
    {
        // The writer thread reads this at the top of each loop pass, so a new value takes effect
        // once the current wait ends, at most 5 seconds later.
        flushInterval = value;
    }

    /// <summary>
    /// Writes out the queue and flushes the inner writer. When this method returns, all text
    /// queued before the call has been written.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown if the writer thread is no longer running.</exception>
    public void Flush()
    {
        // Block until the queue has been written out
        flushedEvent.Reset();
        // The Reset above comes before this request so that a completion left set by an earlier
        // flush cannot end this wait early.
        flushRequestedEvent.Set();

        const int PollingInterval_MSec = 50;
        // Waiting in 50 ms steps lets the loop notice a dead writer thread.
        while (!flushedEvent.Wait(PollingInterval_MSec))
        {
            // A dead writer thread never signals 'flushedEvent';
            // give up waiting rather than block forever.
            if (!writerThread.IsAlive)
            {
                throw new InvalidOperationException("The writer thread is no longer running.");
            }
        }
    }

    /// <summary>
    /// Writes in a non-blocking/asynchronous fashion.
    /// </summary>
    /// <param name="text">Text handed to the inner writer</param>
    /// <exception cref="ObjectDisposedException">Thrown if called after object has been disposed.</exception>
    // May throw exceptions, but will never block the calling thread.
    public void WriteTo(string text)
    {
        if (isDisposed)
        {
            // Object's Dispose() has already been called, and we are no longer in a valid state.
            throw new ObjectDisposedException("The writer was previously disposed");
        }

        // Only enqueues and signals; the writer thread does the actual write.
        textQueue.Enqueue(text);
        textEnqueuedEvent.Set();
    }

    /// <summary>
    /// Writer thread that picks up text from the textQueue and
    /// writes it sequentially (one after another).
    /// </summary>
    private void RunWriterThread()
    {
        // WaitAny reports the lowest signalled index, so quit wins over flush, and flush wins over
        // a batch write.
        var waitHandles = new WaitHandle[] { quitEvent, flushRequestedEvent, textEnqueuedEvent };
        bool isQuitRequested = false;
        DateTime lastFlushTime = DateTime.UtcNow;

        while (!isQuitRequested)
        {
            var flushInterval = GetFlushInterval();

            // Wait with time-out when the flush interval is set
            var waitInterval = TimeSpan.FromSeconds(5.0);

            // With no flush interval the thread still wakes every 5 seconds; a timeout matches no
            // case, so the loop simply re-evaluates.
            if (FlushIntervalHasExpired(lastFlushTime, flushInterval))
            {
                // The interval has passed: request a flush.
                flushRequestedEvent.Set();
            }
            else
            {
                // The interval hasn't passed yet. Adjust the timeout, if necessary.
                AdjustFlushTimeOut(lastFlushTime, flushInterval, ref waitInterval);
            }

            // The flush event is auto-reset and is cleared by this wait; the batch event is
            // manual-reset and stays set until the queue runs empty.
            switch (WaitHandle.WaitAny(waitHandles, waitInterval))
            {
                case 0:
                    isQuitRequested = true;
                    break;

                case 1:
                    // Write everything already queued up.
                    WriteEnqueuedTexts(int.MaxValue);

                    innerWriter.Flush();
                    // Set only after the inner writer has flushed, which is what Flush() waits
                    // for.
                    flushedEvent.Set();
                    lastFlushTime = DateTime.UtcNow;
                    break;

                case 2:
                    // Write a batch of queued text; stay signalled while more is left.
                    if (WriteEnqueuedTexts(100))
                    {
                        // If exactly 100 entries were left, the event stays set; the next pass
                        // dequeues none and then resets it.
                        textEnqueuedEvent.Reset();
                        if (!textQueue.IsEmpty)
                        {
                            textEnqueuedEvent.Set();
                        }
                    }
                    break;
            }
        }

        // Ensure we release all file resources.
        innerWriter.Dispose();
    }

    /// <summary>
    /// Write entries from the queue, up to the specified number. Returns true when the queue
    /// ran empty before the limit was reached.
    /// </summary>
    private bool WriteEnqueuedTexts(int maxEntries)
    {
        // Counts queue entries, not characters; int.MaxValue drains the whole queue.
        int entriesWritten = 0;
        for (;
             entriesWritten < maxEntries && textQueue.TryDequeue(out string text);
             ++entriesWritten)
        {
            innerWriter.WriteTo(text);
        }
        // Example: with a limit of 100 and 30 entries queued, this writes 30 and returns true.
        return entriesWritten < maxEntries;
    }

    private static bool FlushIntervalHasExpired(DateTime lastFlushTime, TimeSpan flushInterval)
    {
        // A zero or negative interval turns periodic flushing off.
        if (flushInterval <= TimeSpan.Zero) return false;
        return DateTime.UtcNow > lastFlushTime + flushInterval;
    }

    private static void AdjustFlushTimeOut(DateTime lastFlushTime, TimeSpan flushInterval, ref TimeSpan waitInterval)
    {
        if (flushInterval <= TimeSpan.Zero)
        {
            return;
        }
        // Example: with a 2 s interval and the last flush 0.5 s ago, this gives 1.5 s, which is
        // below the 5 s default, so the wait shrinks to 1.5 s. With a 10 s interval the wait stays
        // at 5 s. A deadline that has already passed clamps to zero.
        TimeSpan expiresIn = (lastFlushTime + flushInterval) - DateTime.UtcNow;
        if (expiresIn < waitInterval)
        {
            waitInterval = (expiresIn > TimeSpan.Zero) ? expiresIn : TimeSpan.Zero;
        }
    }
}
