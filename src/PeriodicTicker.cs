/*
 * Produces a periodic index over an inclusive range of frames on a WPF dispatcher; the index wraps
 * around, and it counts backwards when the frequency is negative. The constructor builds a
 * DispatcherTimer and queues StartTimer, which stamps the start time and raises the first tick.
 * Each later tick derives the index from elapsed wall-clock time rather than from a tick count, so
 * late or missed ticks do not build up drift. Handlers are added and removed without locks and are
 * raised through OnTicked after every index update.
 */
using System;
using System.Windows.Threading;

/// <summary>Continuous timer that follows the video frame rate.</summary>
public class PeriodicTicker : IDisposable
{
    private readonly DispatcherTimer timer;
    private readonly int firstIndex;
    private readonly int count;
    private readonly double frequencyHz;
    private readonly int startIndex;
    private int currentIndex;
    private DateTime startTime;
    private bool disposed;
    private EventHandler ticked;

    public PeriodicTicker( int lastIndex, double frequencyHz, Dispatcher dispatcher, int firstIndex = 0, int startIndex = -1, DispatcherPriority priority = DispatcherPriority.Render )
    {
        this.firstIndex = firstIndex;
        count = lastIndex - firstIndex + 1;
        this.frequencyHz = frequencyHz;
        // With no explicit start, a forward ticker begins at firstIndex and a backward one, with a
        // negative frequency, begins at lastIndex.
        this.startIndex = startIndex >= 0 ? startIndex : frequencyHz > 0 ? firstIndex : lastIndex;
        currentIndex = this.startIndex;
        // The interval is one frame period in 100 ns units: 30 Hz gives 333333 units, about 33.3
        // ms. The sign of the frequency only sets the direction.
        TimeSpan interval = new TimeSpan( (long)( 1.0e7 / Math.Abs( frequencyHz ) ) );
        timer = new DispatcherTimer( interval, priority, OnTimerTick, dispatcher );
        // Starting is queued on the dispatcher, and StartTimer checks the disposed flag, so
        // disposing before it runs leaves the timer unstarted.
        DispatcherExtensions.BeginInvokeOnDispatcher( dispatcher, StartTimer, priority );
    }

    public void Dispose()
    {
        // After the first call, repeated calls do nothing.
        if( !disposed )
        {
            ReleaseTimer ();
            disposed = true;
        }
    }

    public bool IsDisposed()
    {
        return disposed;
    }

    protected virtual void ReleaseTimer()
    {
        timer.Stop ();
        timer.Tick -= OnTimerTick;
    }

    public int GetCount()
    {
        return count;
    }

    public double GetFrequencyHz()
    {
        return frequencyHz;
    }

    public int GetCurrentIndex()
    {
        return currentIndex;
    }

    public void AddTicked( EventHandler handler )
    {
        EventHandler previous;
        EventHandler current = ticked;
        // Compare-and-swap loop: if another thread replaced the handler list between the read and
        // the swap, the combination is redone on the new value; RemoveTicked works the same way.
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine( (Delegate)previous, (Delegate)handler );
            current = System.Threading.Interlocked.CompareExchange<EventHandler>( ref ticked, combined, previous );
        }
        while( current != previous );
    }

    public void RemoveTicked( EventHandler handler )
    {
        EventHandler previous;
        EventHandler current = ticked;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove( (Delegate)previous, (Delegate)handler );
            current = System.Threading.Interlocked.CompareExchange<EventHandler>( ref ticked, remaining, previous );
        }
        while( current != previous );
    }

    protected virtual void OnTicked()
    {
        ThreadPoolExtensions.RaiseEvent( ticked, this );
    }

    private void StartTimer()
    {
        if( !disposed )
        {
            startTime = DateTime.Now;
            timer.Start ();
            OnTicked ();
        }
    }

    private void OnTimerTick( object sender, EventArgs e )
    {
        TimeSpan elapsed = DateTime.Now - startTime;
        // A negative frequency gives negative steps, and the C# remainder keeps the sign of the
        // dividend, so count is added to make the offset positive. With firstIndex 0, count 10,
        // startIndex 9 and -30 Hz, 0.1 s gives steps -3, offset 7 and index (9 + 7) % 10 = 6.
        int steps = (int)Math.Round( elapsed.TotalSeconds * frequencyHz );
        int offset = count + steps % count;
        currentIndex = firstIndex + ( startIndex - firstIndex + offset ) % count;
        OnTicked ();
    }
}
