/*
 * Reports whether the running application is on its first run or an upgrade by comparing the entry
 * assembly's version with a per-user stored one, and looks for newer releases by downloading a
 * plain version string from a status URI. Values are read and written through RegistryHelper under
 * keys built from a prefix. CheckIfDue fetches only when the last successful check is older than
 * the interval, and LaunchDownload downloads and starts the file at the download URI. The mutex
 * guards the latest-version fields and the one-time stored-version check.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using Gallabex.Utilities;
 
public sealed class UpdateChecker
{
    private Uri statusLocation;
    private Uri updateLocation;
    private TimeSpan checkInterval;
    private string applicationRegistryKey;
    private Version currentVersion;
    private Version registryVersion;
    /// <summary>
    /// True when no parseable stored version existed; registryValueIsUpdated is then true as well.
    /// </summary>
    private bool registryValueIsNew;
    private bool registryValueIsUpdated;
    private bool registryValidated;
    private Version updateAvailableVersion;
    /// <summary>
    /// True only when the latest fetch found a version different from the one known before it;
    /// cleared whenever stored state is restored.
    /// </summary>
    private bool updateAvailableVersionIsNew;
    private readonly object mutex = new object();
    /// <summary>
    /// Defaults: the entry assembly's version, key prefix P2D and one day between network checks.
    /// </summary>
    public UpdateChecker()
    {
        this.SetCurrentVersion(GetEntryAssemblyVersion());
        this.SetRegistryKeyPrefix("P2D");
        this.SetCheckInterval(TimeSpan.FromDays(1.0));
    }

    private static readonly Logger logger = new Logger("Controllers.P2DUpdateService");
    /// <summary>
    /// Never reports a first run, upgrade or newer version: the stored check is marked done with
    /// the current version, and the latest version equals the current one. CheckIfDue is never due,
    /// since DateTime.Now minus DateTime.MinValue (about ten thousand years) stays below
    /// TimeSpan.MaxValue (about twenty-nine thousand years).
    /// </summary>
    public static UpdateChecker CreateDisabled()
    {
        UpdateChecker obj = new UpdateChecker();
        obj.registryVersion = obj.GetCurrentVersion();
        obj.registryValueIsNew = false;
        obj.registryValueIsUpdated = false;
        obj.registryValidated = true;
        obj.SetCheckInterval(TimeSpan.MaxValue);
        obj.updateAvailableVersion = obj.GetCurrentVersion();
        obj.updateAvailableVersionIsNew = false;
        return obj;
    }
    public Uri GetVersionUri()
    {
        return this.statusLocation;
    }
    public void SetVersionUri(Uri location)
    {
        this.statusLocation = location;
    }
    public Uri GetDownloadUri()
    {
        return this.updateLocation;
    }
    public void SetDownloadUri(Uri location)
    {
        this.updateLocation = location;
    }
    public TimeSpan GetCheckInterval()
    {
        return this.checkInterval;
    }
    public void SetCheckInterval(TimeSpan interval)
    {
        this.checkInterval = interval;
    }
    public string GetRegistryKeyPrefix()
    {
        return this.applicationRegistryKey;
    }
    public void SetRegistryKeyPrefix(string registryKey)
    {
        this.applicationRegistryKey = registryKey;
    }
    private string GetVersionKey()
    {
        return this.BuildRegistryKeyPath("Version");
    }
    private string GetLatestVersionKey()
    {
        return this.BuildRegistryKeyPath("UpdateLastFoundVersion");
    }
    private string GetLastCheckKey()
    {
        return this.BuildRegistryKeyPath("UpdateLastCheck");
    }
    /// <summary>
    /// With prefix P2D, Version becomes P2D\Version; a null or empty prefix leaves the bare name.
    /// </summary>
    private string BuildRegistryKeyPath(string subkey)
    {
        if (string.IsNullOrEmpty(this.GetRegistryKeyPrefix()))
        {
            return subkey;
        }

        return this.GetRegistryKeyPrefix() + "\\" + subkey;
    }
    public static Version GetEntryAssemblyVersion()
    {
        return Assembly.GetEntryAssembly().GetName().Version;
    }
    public Version GetCurrentVersion()
    {
        return this.currentVersion;
    }
    private void SetCurrentVersion(Version version)
    {
        this.currentVersion = version;
    }
    public Version GetStoredVersion()
    {
        this.RetrieveRegistryValues();
        return this.registryVersion;
    }
    public bool IsFirstRun()
    {
        this.RetrieveRegistryValues();
        return this.registryValueIsNew;
    }
    public bool IsUpgrade()
    {
        this.RetrieveRegistryValues();
        return this.registryValueIsUpdated;
    }
    private void RetrieveRegistryValues()
    {
        lock (this.mutex)
        {
            if (this.registryValidated)
            {
                return;
            }

            this.registryVersion = null;
            string text = RegistryHelper.RestoreStringValue(this.GetVersionKey(), null);
            if (text != null)
            {
                try
                {
                    this.registryVersion = new Version(text);
                }
                catch (Exception ex)
                {
                    logger.Warning(ex, "Failed to parse " + text);
                }
            }
 
            // Unparseable stored text leaves registryVersion null, so it counts as a first run;
            // the || short-circuits, so null is never compared.
            this.registryValueIsNew = this.registryVersion == null;
            this.registryValueIsUpdated = this.registryValueIsNew || this.GetCurrentVersion() > this.registryVersion;
            if (this.registryValueIsUpdated)
            {
                RegistryHelper.StoreValueForCurrentUser(this.GetVersionKey(), this.GetCurrentVersion().ToString());
            }
 
            this.registryValidated = true;
        }
    }
    public Version GetLatestVersion()
    {
        lock (this.mutex)
        {
            return this.updateAvailableVersion;
        }
    }
    public bool IsLatestNewer()
    {
        lock (this.mutex)
        {
            // lock is re-entrant on the same thread, so the nested lock in GetLatestVersion does
            // not block.
            if (this.GetLatestVersion() != null)
            {
                return this.GetLatestVersion() > this.GetCurrentVersion();
            }

            return false;
        }
    }
    public bool HasLatestChanged()
    {
        lock (this.mutex)
        {
            return this.updateAvailableVersionIsNew;
        }
    }
    public bool CheckIfDue()
    {
        // A missing last-check time defaults to DateTime.MinValue, so the first call is due. When
        // not due, the last-found version is loaded from storage so IsLatestNewer still works
        // without a fetch.
        DateTime dateTime = RegistryHelper.RestoreDateTimeValue(this.GetLastCheckKey(), DateTime.MinValue);
        if (DateTime.Now - dateTime >= this.GetCheckInterval())
        {
            try
            {
                return this.DownloadLatestVersion(CancellationToken.None);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, "Failed to read Update service");
                return false;
            }
        }
 
        this.GetRegistryValues();
        return false;
    }
    public bool DownloadLatestVersion(CancellationToken cancellationToken)
    {
        // Returns true when status text was fetched, even if it does not parse as a version.
        logger.Info("Starting update check");
        string appCast = null;
        using (WebClient webClient = new WebClient())
        {
            using (AutoResetEvent resetEvent = new AutoResetEvent(false))
            {
                // The handler always sets the event; on an error or cancellation appCast stays
                // null.
                webClient.DownloadStringCompleted += (sender, e) =>
                {
                    if (!e.Cancelled && e.Error == null)
                    {
                        appCast = e.Result;
                    }

                    resetEvent.Set();
                };
                webClient.DownloadStringAsync(this.GetVersionUri());
                if (cancellationToken.CanBeCanceled)
                {
                    // Index 1 is the token's handle. After CancelAsync the code still waits for
                    // the handler to set the event before the event is disposed, then throws
                    // OperationCanceledException.
                    if (WaitHandle.WaitAny(new WaitHandle[] { resetEvent, cancellationToken.WaitHandle }) == 1)
                    {
                        webClient.CancelAsync();
                        resetEvent.WaitOne();
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                else
                {
                    resetEvent.WaitOne();
                }
            }
        }
 
        // Loads the previously found version so the comparison below is against it, and clears the
        // change flag so a failed fetch reports no change.
        this.GetRegistryValues();
        bool result;
        if (appCast == null)
        {
            logger.Info("failed to fetch update status");
            result = false;
        }
        else
        {
            // Any fetched text updates the check time, so even an unparseable response puts off
            // the next check by the interval.
            RegistryHelper.StoreValueForCurrentUser(this.GetLastCheckKey(), DateTime.Now);
            if (Version.TryParse(appCast, out Version result2))
            {
                lock (this.mutex)
                {
                    // Example: a known 2.0 and a response of 2.1 set the flag; fetching 2.1 again
                    // later leaves it false.
                    this.updateAvailableVersionIsNew = result2 != this.updateAvailableVersion;
                    this.updateAvailableVersion = result2;
                    RegistryHelper.StoreValueForCurrentUser(this.GetLatestVersionKey(), this.updateAvailableVersion.ToString());
                    logger.Info("Found update " + appCast);
                }
            }
            else
            {
                logger.Warning("could not parse " + appCast);
            }
 
            result = true;
        }
 
        return result;
    }
    private void GetRegistryValues()
    {
        logger.Info("Restoring update state");
        lock (this.mutex)
        {
            if (this.updateAvailableVersion == null)
            {
                if (Version.TryParse(RegistryHelper.RestoreStringValue(this.GetLatestVersionKey(), null), out var version))
                {
                    this.updateAvailableVersion = version;
                }
            }

            this.updateAvailableVersionIsNew = false;
        }
    }
    /// <summary>
    /// Returns true only once the downloaded file has been started, and the file is kept. If the
    /// download fails, or starting the file throws Win32Exception, the local file is deleted and
    /// false is returned.
    /// </summary>
    public bool LaunchDownload(IProgress<double> progress, CancellationToken cancellationToken)
    {
        FileDownloader arkDownload = new FileDownloader(this.GetDownloadUri(), null);
        if (arkDownload.Download(progress, cancellationToken))
        {
            try
            {
                logger.Info("updating " + arkDownload.GetLocalPath());
                Process.Start(arkDownload.GetLocalPath());
                return true;
            }
            catch (Win32Exception ex)
            {
                logger.Warning(ex, "failed to update to " + arkDownload.GetLocalPath());
            }
        }

        arkDownload.DeleteLocalFile();
        return false;
    }
}
