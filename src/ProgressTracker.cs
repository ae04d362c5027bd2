using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal sealed class ProgressTracker
{
    private readonly Action<double, string> progressCallback;

    private readonly Stream stream;

    /// <summary>
    /// Started in the constructor, so the rate is the average since construction.
    /// </summary>
    private readonly Stopwatch stopwatch;

    public ProgressTracker(Action<double, string> progress, Stream stream)
    {
        this.progressCallback = progress;
        this.stream = stream;
        this.stopwatch = Stopwatch.StartNew();
    }

    public void WaitWithProgress(Task task, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (this.progressCallback != null)
        {
            while (!task.Wait(50, cancellationToken))
            {
                this.ReportProgress();
            }
        }
        else
        {
            task.Wait(cancellationToken);
        }
        // A cancel during the wait throws instead of sending a final report.
        cancellationToken.ThrowIfCancellationRequested();
        this.ReportProgress();
    }

    public async Task WaitWithProgressAsync(Task task, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (this.progressCallback != null)
        {
            // Report once before the first wait. If the token is cancelled, the delay finishes
            // cancelled and the next pass throws.
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                this.ReportProgress();
            }
            while (await Task.WhenAny(task, Task.Delay(50, cancellationToken)).ConfigureAwait(continueOnCapturedContext: false) != task);
        }
        else
        {
            // Without a callback the token is only checked once the task ends.
            await task.ConfigureAwait(continueOnCapturedContext: false);
        }
        cancellationToken.ThrowIfCancellationRequested();
        this.ReportProgress();
    }

    public void ReportProgress()
    {
        try
        {
            // A closed stream can neither read nor write, so skip it quietly.
            if (!this.stream.CanRead && !this.stream.CanWrite)
            {
                return;
            }
            long length = this.stream.Length;
            long position = this.stream.Position;
            // Max(length, 1) avoids dividing by zero on an empty stream. Min caps the value when
            // position runs past length. For example, 50 of 200 bytes gives 25.
            double percent = Math.Min(100.0, 100.0 * (double)position / (double)Math.Max(length, 1L));
            string rate = FormatTransferRate(position, this.stopwatch.Elapsed.TotalSeconds);
            this.progressCallback?.Invoke(percent, rate);
        }
        catch (IOException)
        {
        }
        catch (NotSupportedException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private static string FormatTransferRate(long bytes, double seconds)
    {
        // Under 0.1 s the rate is too unstable to show, so it is left empty.
        if (seconds <= 0.1)
        {
            return string.Empty;
        }
        int bytesPerSecond = (int)(bytes / seconds);
        // From 10 MiB/s the value is whole MiB, using integer division, so 15,000,000 B/s shows
        // 14. Between 1 and 10 MiB/s it keeps a fraction. KiB works the same way.
        if (bytesPerSecond >= 10485760)
        {
            return string.Format(StringTable.Resolve(1922797282), bytesPerSecond / 1048576);
        }
        if (bytesPerSecond >= 1048576)
        {
            return string.Format(StringTable.Resolve(1922797265), bytesPerSecond / 1048576.0);
        }
        if (bytesPerSecond >= 10240)
        {
            return string.Format(StringTable.Resolve(1922797884), bytesPerSecond / 1024);
        }
        if (bytesPerSecond >= 1024)
        {
            return string.Format(StringTable.Resolve(1922797867), bytesPerSecond / 1024.0);
        }
        return string.Format(StringTable.Resolve(1922797846), bytesPerSecond);
    }
}
