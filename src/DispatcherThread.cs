/*
 * Runs a WPF Dispatcher loop on its own thread, started in the constructor, and lets callers queue
 * work on it synchronously or asynchronously. The constructor blocks until the new thread has
 * stored its Dispatcher, so the instance is usable as soon as it is built. The dispatcher and
 * thread fields are shared between threads and guarded by syncObject. Dispose clears both, shuts
 * the dispatcher down and joins the thread; after that the invoke methods and SetPriority throw
 * ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Windows.Threading;

public sealed class DispatcherThread : IDisposable
{
    public DispatcherThread(bool isBackground = true,
                            ThreadPriority priority = ThreadPriority.Normal,
                            string name = "Dispatcher thread",
                            ApartmentState? apartmentState = null)
    {
        this.name = name;

        this.threadDebugger = new Logger(name);
        this.threadDebugger.Info(GetType().Name + " - " + GetType().Name + " - thread created");

        this.dispatcherThread = new Thread(Run)
        {
            IsBackground = isBackground,
            Priority = priority,
            Name = name
        };

        // Apartment state has to be set before Start; a started thread rejects the change.
        if (apartmentState.HasValue)
        {
            this.dispatcherThread.SetApartmentState(apartmentState.Value);
        }

        this.dispatcherThread.Start();

        this.threadDebugger.Info(GetType().Name + " - " + GetType().Name + " - thread started");
        this.threadDebugger.Info(StringTable.Resolve(1922778166));
        // Blocks until Run has stored its Dispatcher, so the invoke methods work once the
        // constructor returns.
        FirerResetEvents.WaitOne();
        this.threadDebugger.Info(StringTable.Resolve(1922778128));
    }

    private readonly object syncObject = new object();

    protected Dispatcher dispatcher;
    private Thread dispatcherThread;
    private readonly string name;

    private readonly Logger threadDebugger;

    /// <summary>
    /// Set once by Run and never reset; the constructor waits on it.
    /// </summary>
    private ManualResetEvent FirerResetEvents = new ManualResetEvent(false);
    public void Dispose()
    {
        Dispatcher oldDispatcher;
        Thread oldThread;
        // Both fields are taken and cleared under the lock, so a second Dispose finds nulls and
        // only logs, and later calls see the instance as stopped.
        lock (syncObject)
        {
            this.threadDebugger.Info(GetType().Name + " - Dispose");
            oldDispatcher = this.dispatcher;
            this.dispatcher = null;
            oldThread = this.dispatcherThread;
            this.dispatcherThread = null;
        }

        // Shutdown and join run outside the lock, so a running action that takes the lock can finish.
        if (oldDispatcher != null)
        {
            this.threadDebugger.Info(GetType().Name + " - Dispose - InvokeShutdown");
            oldDispatcher.InvokeShutdown();
            this.threadDebugger.Info(GetType().Name + " - Dispose - InvokeShutdown - complete");
        }

        // Wait for the dispatcher thread to be shut down
        if (oldThread != null)
        {
            // Join is skipped for an unstarted thread, on which it would throw.
            if(oldThread.ThreadState != ThreadState.Unstarted)
            {
                this.threadDebugger.Info(GetType().Name + " - Dispose - join thread");
                oldThread.Join();
                this.threadDebugger.Info(GetType().Name + " - Dispose - join thread - complete");
            }
        }

        this.threadDebugger.Info(GetType().Name + " - Dispose done");
    }

    public string Name
    {
        get { return this.name; }
    }

    public bool IsStopped()
    {
        lock (syncObject)
        {
            return (this.dispatcher == null);
        }
    }

    public ThreadPriority GetPriority()
    {
        lock (syncObject)
        {
            Thread c = dispatcherThread;
            // After Dispose this reports Normal instead of failing.
            return (c != null ? c.Priority : ThreadPriority.Normal);
        }
    }

    public void SetPriority(ThreadPriority priority)
    {
        lock (syncObject)
        {
            if (this.dispatcherThread == null)
            {
                this.threadDebugger.Warning(GetType().Name + " - DispatchTheOperation OP threw an object disposed exception.");

                // They asked for us to do something...but we were already shut down.
                throw new ObjectDisposedException(name);
            }

            this.dispatcherThread.Priority = priority;
        }
    }

    public void InvokeSync(Action action, DispatcherPriority dispatcherPriority)
    {
        Dispatcher dispatcher;
        lock (syncObject)
        {
            // The dispatcher is read under the lock but invoked outside it, so the action may
            // itself call members that take the lock. Invoke blocks until the action has finished
            // on the dispatcher thread.
            dispatcher = this.dispatcher;
            if (dispatcher == null)
            {
                this.threadDebugger.Warning(GetType().Name + " - DispatchTheOperation threw an object disposed exception.");

                // They asked for us to do something...but we were already shut down.
                throw new ObjectDisposedException(name);
            }
        }

        dispatcher.Invoke(action, dispatcherPriority);
    }

    public void InvokeAsync(Action action, DispatcherPriority dispatcherPriority)
    {
        Dispatcher dispatcher;
        lock (syncObject)
        {
            dispatcher = this.dispatcher;
            if (dispatcher == null)
            {
                this.threadDebugger.Warning(GetType().Name + " - DispatchTheOperation threw an object disposed exception.");

                // They asked for us to do something...but we were already shut down.
                throw new ObjectDisposedException(name);
            }
        }

        // BeginInvoke queues the action and returns at once; errors the action raises are not seen
        // by this caller.
        dispatcher.BeginInvoke(action, dispatcherPriority);
    }

    private void Run()
    {
        this.threadDebugger.Info(GetType().Name + " - Run");

        lock (syncObject)
        {
            this.threadDebugger.Info(GetType().Name + " - Run - Access dispatcher");
            // CurrentDispatcher creates the Dispatcher bound to this thread; the event is set
            // inside the lock, so the field is stored before the constructor resumes.
            this.dispatcher = Dispatcher.CurrentDispatcher;
            this.threadDebugger.Info(GetType().Name + " - Run - Access dispatcher done");
            FirerResetEvents.Set();
        }

        // Processes queued work until Dispose calls InvokeShutdown.
        Dispatcher.Run();
        this.threadDebugger.Info(GetType().Name + " - Run done");
    }
}
