using System;
using System.IO;
using System.Net;
using System.Threading;

/// <summary>
/// Web resource that can be downloaded to a local file.
/// </summary>
sealed class FileDownloader
{
    // True if the download goes to a temporary file
    bool extract;

    // Web resource to download
    readonly Uri url;

    // Target resouce to download to
    readonly string destination;

    /// <summary>
    /// Shared by all instances.
    /// </summary>
    static readonly Logger log = new Logger("Extern");

    /// <summary>
    /// Package attributes.
    /// </summary>
    /// <param name="url">Web resource.</param>
    /// <param name="destination">Local storage to write to. Optional: If not specified, a temporary file is used.</param>
    public FileDownloader(Uri url, string destination = null)
    {
        this.url = url;
        // A null, empty or whitespace destination switches to a temporary file; this flag also
        // decides how DeleteLocalFile cleans up.
        this.extract = string.IsNullOrWhiteSpace(destination);
        // Temporary files are named after the last URL segment, e.g. "/data/pkg.zip" gives
        // "pkg.zip".
        this.destination = extract ? GetExtractDestination(url) : destination;
    }

    /// <summary>
    /// Url of the web resource.
    /// </summary>
    /// <returns>Web resource Uri.</returns>
    public Uri GetSourceUri()
    {
        return url;
    }

    /// <summary>
    /// Local path the resource is downloaded to.
    /// </summary>
    /// <returns>Full path incl. filename.</returns>
    public string GetLocalPath()
    {
        return destination;
    }

    /// <summary>
    /// Downloads the resource. May be cancelled.
    /// </summary>
    /// <param name="progress">Optional callback with value between 0 and 1.</param>
    /// <param name="cancellationToken">Allows cancellation of operation.</param>
    /// <returns>False on error; throws if cancelled.</returns>
    public bool Download(IProgress<double> progress, CancellationToken cancellationToken)
    {
        // A directory that cannot be created is reported as false, not thrown.
        if (!PrepareTargetDirectory())
        {
            return false;
        }

        // Written by the completion handler before waitHandle is set, so it is read only after a
        // wait returns.
        bool complete = default;

        try
        {
            using (WebClient client = new WebClient())
            using (AutoResetEvent waitHandle = new AutoResetEvent(false))
            {
                if (progress != null)
                {
                    // Scales the 0-100 percentage to 0-1, e.g. 45 becomes 0.45.
                    client.DownloadProgressChanged += (s, e) => { progress.Report(e.ProgressPercentage / 100d); };
                }
                client.DownloadFileCompleted += (s, e) =>
                {
                    // Cancelled or failed transfers count as incomplete, so the finally block
                    // removes the partial file.
                    complete = !e.Cancelled && e.Error == null;
                    waitHandle.Set();
                };
                client.DownloadFileAsync(GetSourceUri(), GetLocalPath());

                if (cancellationToken.CanBeCanceled)
                {
                    // If both handles are signalled, WaitAny returns the lowest index, so a
                    // finished download wins over a late cancellation.
                    if (WaitHandle.WaitAny(new[] { waitHandle, cancellationToken.WaitHandle }) != 0)
                    {
                        log.Info("Download cancelled by user.");
                        client.CancelAsync();
                        // The completion handler must run before the throw, so the client has
                        // released the file before it is deleted.
                        waitHandle.WaitOne(); //Wait for DownloadFileCompleted signal.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                else
                {
                    // Blocks until the transfer ends; there is no timeout.
                    waitHandle.WaitOne();
                }
            }
            if (complete)
            {
                log.Info("Download successful.");
            }

            return complete;
        }
        finally
        {
            // Runs on failure, on cancellation and on any exception, so no partial file is left
            // behind.
            if (!complete)
            {
                DeleteLocalFile();
            }
        }
    }

    /// <summary>
    /// Creates destination directory, if it does not exist.
    /// </summary>
    /// <returns>False on error.</returns>
    bool PrepareTargetDirectory()
    {
        try
        {
            // A path with no directory part passes null here; the exception is caught and reported
            // as false.
            Directory.CreateDirectory(Path.GetDirectoryName(GetLocalPath()));
            return true;
        }
        catch (Exception e)
        {
            log.Warning(e, "Failed creating path for " + GetLocalPath());
            return false;
        }
    }

    /// <summary>
    /// Cleans up the target path.
    /// </summary>
    /// <returns>False on error.</returns>
    public bool DeleteLocalFile()
    {
        if (extract)
        {
            // Temporary downloads are removed through the helper that created them.
            bool success = TempFileHelper.DeleteTempFile(GetLocalPath());
            if (!success)
            {
                log.Warning("Failed cleaning up downloaded file: " + GetLocalPath());
            }
            return success;
        }
        try
        {
            string file = GetLocalPath();
            // A missing file counts as cleaned up.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
        catch (Exception e)
        {
            log.Warning(e, "Failed cleaning up downloaded file: " + GetLocalPath());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates a temporary file path named after the web resource.
    /// </summary>
    /// <param name="url">File path to the web resource.</param>
    /// <returns>Temporary file path.</returns>
    static string GetExtractDestination(Uri url)
    {
        return TempFileHelper.CreateTempDirectoryFile(Path.GetFileName(url.LocalPath));
    }
}
