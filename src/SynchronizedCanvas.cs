/*
 * Wraps another IBitmapSurface and forwards each call under one private lock. Calls from different
 * threads therefore reach the inner surface one at a time, but a returned bitmap is then used
 * outside the lock.
 */
using System.Windows.Media.Imaging;

public sealed class SynchronizedCanvas : IBitmapSurface
{
    private readonly IBitmapSurface inner;

    private readonly object syncLock = new object();

    public SynchronizedCanvas(IBitmapSurface inner)
    {
        this.inner = inner;
    }

    public void Clear()
    {
        lock (this.syncLock)
        {
            this.inner.Clear();
        }
    }

    public void SetBitmap(WriteableBitmap bitmap)
    {
        lock (this.syncLock)
        {
            this.inner.SetBitmap(bitmap);
        }
    }

    public WriteableBitmap CreateBitmap(int width, int height)
    {
        lock (this.syncLock)
        {
            return this.inner.CreateBitmap(width, height);
        }
    }
}
