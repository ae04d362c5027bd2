/*
 * Extension helpers for background work and events. The QueueWithDelay overloads capture a
 * delegate and its arguments and run them on a thread-pool thread, sleeping that thread first when
 * the delay is positive. RaiseEvent invokes a handler on the calling thread only when it has
 * subscribers. RaiseEventAsync builds the arguments on the calling thread and invokes the handler
 * on the pool. CreateDisposable wraps an Action so that disposing runs it once.
 */
using System;
using System.ComponentModel;
using System.Threading;

static class ThreadPoolExtensions
{
    #region Public methods

    /// <summary>
    /// With zero delay the work item runs as soon as the pool schedules it.
    /// </summary>
    public static void QueueWithDelay(this Action self)
    {
        QueueWithDelay(self, TimeSpan.Zero);
    }

    public static void QueueWithDelay(this Action self, TimeSpan execTime)
    {
        // The sleep blocks a pool thread for the whole delay, and zero or negative delays skip it.
        // An exception from the delegate is thrown on the pool thread, not to the caller.
        System.Threading.ThreadPool.QueueUserWorkItem(workItem =>
        {
            if (execTime > TimeSpan.Zero)
                Thread.Sleep(execTime);

            self();
        });
    }

    public static void QueueWithDelay<TArg>(this Action<TArg> self, TArg arg)
    {
        QueueWithDelay(self, arg, TimeSpan.Zero);
    }

    /// <summary>
    /// Argument values are captured when the item is queued; for reference types the delegate later
    /// sees the same object, including changes made in the meantime.
    /// </summary>
    public static void QueueWithDelay<TArg>(this Action<TArg> self, TArg arg, TimeSpan execTime)
    {
        System.Threading.ThreadPool.QueueUserWorkItem(workItem =>
        {
            if (execTime > TimeSpan.Zero)
                Thread.Sleep(execTime);

            self(arg);
        });
    }

    public static void QueueWithDelay<TArg1, TArg2>(this Action<TArg1, TArg2> self, TArg1 arg1, TArg2 arg2)
    {
        QueueWithDelay(self, arg1, arg2, TimeSpan.Zero);
    }

    public static void QueueWithDelay<TArg1, TArg2>(this Action<TArg1, TArg2> self, TArg1 arg1, TArg2 arg2, TimeSpan execTime)
    {
        System.Threading.ThreadPool.QueueUserWorkItem(workItem =>
        {
            if (execTime > TimeSpan.Zero)
                Thread.Sleep(execTime);

            self(arg1, arg2);
        });
    }

    public static void QueueWithDelay<TArg1, TArg2, TArg3>(this Action<TArg1, TArg2, TArg3> self, TArg1 arg1, TArg2 arg2,
        TArg3 arg3)
    {
        QueueWithDelay(self, arg1, arg2, arg3, TimeSpan.Zero);
    }

    public static void QueueWithDelay<TArg1, TArg2, TArg3>(this Action<TArg1, TArg2, TArg3> self, TArg1 arg1, TArg2 arg2,
        TArg3 arg3, TimeSpan execTime)
    {
        System.Threading.ThreadPool.QueueUserWorkItem(workItem =>
        {
            if (execTime > TimeSpan.Zero)
                Thread.Sleep(execTime);

            self(arg1, arg2, arg3);
        });
    }

    public static void RaiseEvent(this EventHandler self, object sender)
    {
        var e = self;
        if (e != null)
        {
            e(sender, EventArgs.Empty);
        }
    }

    public static void RaiseEvent(this PropertyChangedEventHandler self, object sender, string propertyName)
    {
        var e = self;
        if (e != null)
        {
            e(sender, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static void RaiseEvent<TEventArgs>(this EventHandler<TEventArgs> self, object sender, TEventArgs e)
        where TEventArgs : EventArgs
    {
        var eventHandler = self;
        if (eventHandler != null)
        {
            eventHandler(sender, e);
        }
    }

    /// <summary>
    /// The factory is called only when there are subscribers, so no arguments are built for an
    /// event nobody handles; a null result throws.
    /// </summary>
    public static void RaiseEvent<TEventArgs>(this EventHandler<TEventArgs> self, object sender,
        Func<TEventArgs> createEventArgs) where TEventArgs : EventArgs
    {
        var eventHandler = self;
        if (eventHandler != null)
        {
            TEventArgs e = createEventArgs();
            if (e == null)
            {
                throw new InvalidOperationException("createEventArgs() returned null.");
            }

            eventHandler(sender, e);
        }
    }

    /// <summary>
    /// Returns at once; handlers run later on a pool thread, so their exceptions never reach this
    /// caller.
    /// </summary>
    public static void RaiseEventAsync(this EventHandler self, object sender)
    {
        var e = self;
        if (e != null)
        {
            var args = EventArgs.Empty;
            System.Threading.ThreadPool.QueueUserWorkItem(workItem => e(sender, args));
        }
    }

    public static void RaiseEventAsync(this PropertyChangedEventHandler self, object sender, string propertyName)
    {
        var e = self;
        if (e != null)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            System.Threading.ThreadPool.QueueUserWorkItem(workItem => e(sender, args));
        }
    }

    public static void RaiseEventAsync<TEventArgs>(this EventHandler<TEventArgs> self, object sender, TEventArgs e)
        where TEventArgs : EventArgs
    {
        var eventHandler = self;
        if (eventHandler != null)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(workItem => eventHandler(sender, e));
        }
    }

    /// <summary>
    /// The factory runs and is null-checked on the calling thread, so the InvalidOperationException
    /// is thrown here rather than on the pool.
    /// </summary>
    public static void RaiseEventAsync<TEventArgs>(this EventHandler<TEventArgs> self, object sender,
        Func<TEventArgs> createEventArgs) where TEventArgs : EventArgs
    {
        var eventHandler = self;
        if (eventHandler != null)
        {
            TEventArgs e = createEventArgs();
            if (e == null)
            {
                throw new InvalidOperationException("createEventArgs() returned null.");
            }

            System.Threading.ThreadPool.QueueUserWorkItem(workItem => eventHandler(sender, e));
        }
    }

    public static IDisposable CreateDisposable(this Action self)
    {
        IDisposable result = new ActionDisposable(self);
        return result;
    }

    /// <summary>
    /// Runs the wrapped action on the first Dispose only. The flag is set before the action runs,
    /// so a Dispose made from inside the action, or after it threw, does nothing.
    /// </summary>
    private sealed class ActionDisposable : IDisposable
    {
        private readonly Action _action;
        private bool _hasBeenDisposed;

        public ActionDisposable(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            if (!this._hasBeenDisposed)
            {
                this._hasBeenDisposed = true;
                _action();
            }
        }
    }

    #endregion
}
