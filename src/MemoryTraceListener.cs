/*
 * Keeps the most recent trace output in memory as time-stamped lines and notifies subscribers as
 * each line is added. Every Write, WriteLine and TraceEvent call ends in Log. Log formats the
 * line, appends it to a bounded queue under syncLock, and then raises the message-logged event
 * outside the lock. Readers copy the queue under the same lock. Subscriptions are changed by
 * compare-and-swap on the handler field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

internal sealed class MemoryTraceListener : TraceListener
{
    private readonly int maxLines;

    private readonly Queue<string> lastLines;

    private EventHandler<MemoryTraceListener.TraceMessageEventArgs>? refresh;

    private readonly object syncLock = new object();

    public MemoryTraceListener(int maxLines = 1000)
    {
        this.maxLines = maxLines;
        this.lastLines = new Queue<string>(maxLines);
    }

    /// <summary>
    /// Returns the listener already registered in Trace.Listeners, and SingleOrDefault throws if
    /// more than one is registered. When none is registered, the new instance is not added to the
    /// listeners, so it receives no trace output on its own.
    /// </summary>
    public static MemoryTraceListener GetInstance() =>
        Trace.Listeners.OfType<MemoryTraceListener>().SingleOrDefault() ?? new MemoryTraceListener(1000);

    public string[] GetEntries()
    {
        lock (this.syncLock)
        {
            return this.lastLines.ToArray();
        }
    }

    public string[] GetRecentEntries(int count)
    {
        lock (this.syncLock)
        {
            // Lines come back newest first: with A, B, C stored and count 2 this returns C, B. A
            // count above the stored number returns every line, and zero or less returns none.
            return this.lastLines.Reverse().Take(count).ToArray();
        }
    }

    public void AddMessageLogged(EventHandler<MemoryTraceListener.TraceMessageEventArgs> handler)
    {
        EventHandler<MemoryTraceListener.TraceMessageEventArgs>? innerRefresh = this.refresh;
        EventHandler<MemoryTraceListener.TraceMessageEventArgs>? value;
        // Loops until no other thread has replaced refresh between the read and the swap, so
        // concurrent subscriptions are not lost.
        do
        {
            value = innerRefresh;
            EventHandler<MemoryTraceListener.TraceMessageEventArgs>? handler2 = (EventHandler<MemoryTraceListener.TraceMessageEventArgs>?)Delegate.Combine(value, handler);
            innerRefresh = Interlocked.CompareExchange(ref this.refresh, handler2, value);
        }
        while (innerRefresh != value);
    }

    public void RemoveMessageLogged(EventHandler<MemoryTraceListener.TraceMessageEventArgs> handler)
    {
        EventHandler<MemoryTraceListener.TraceMessageEventArgs>? innerRefresh = this.refresh;
        EventHandler<MemoryTraceListener.TraceMessageEventArgs>? value;
        do
        {
            value = innerRefresh;
            EventHandler<MemoryTraceListener.TraceMessageEventArgs>? handler2 = (EventHandler<MemoryTraceListener.TraceMessageEventArgs>?)Delegate.Remove(value, handler);
            innerRefresh = Interlocked.CompareExchange(ref this.refresh, handler2, value);
        }
        while (innerRefresh != value);
    }

    public override bool IsThreadSafe => true;

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
        this.Log(eventCache.DateTime.ToLocalTime(), StringTable.Resolve(1922800143), new object[] { eventType, message });
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
    {
        // The caller's arguments are formatted here with the invariant culture, and Log then puts
        // the event type and this text into the resolved template.
        this.Log(eventCache.DateTime.ToLocalTime(), StringTable.Resolve(1922800143), new object[] { eventType, string.Format(CultureInfo.InvariantCulture, format, args) });
    }

    public override void Write(string message)
    {
        // With no arguments, Log uses the message as it is, so braces in it are not read as format
        // placeholders.
        this.Log(DateTime.Now, message, Array.Empty<object>());
    }

    public override void WriteLine(string message)
    {
        this.Log(DateTime.Now, message, Array.Empty<object>());
    }

    private void Log(DateTime time, string message, object[] args)
    {
        string line = string.Format(CultureInfo.InvariantCulture, StringTable.Resolve(1922789917), time, args != null && args.Length != 0 ? string.Format(message, args) : message);
        lock (this.syncLock)
        {
            if (this.lastLines.Count == this.maxLines)
            {
                this.lastLines.Dequeue();
            }
            this.lastLines.Enqueue(line);
        }
        // The event is raised after the lock is released, on the logging thread.
        this.OnMessageLogged(line);
    }

    private void OnMessageLogged(string line)
    {
        // Copying the field first means a concurrent removal of the last handler cannot null it
        // between the check and the call.
        EventHandler<MemoryTraceListener.TraceMessageEventArgs>? handler = this.refresh;
        if (handler != null)
        {
            handler.Invoke(this, new MemoryTraceListener.TraceMessageEventArgs(line));
        }
    }

    public sealed class TraceMessageEventArgs : EventArgs
    {
        private readonly string message;

        public TraceMessageEventArgs(string message)
        {
            this.message = message;
        }

        public string GetMessage() => this.message;
    }
}
