/*
 * Drives a view for finding a testee's scan records on the scan service, choosing one and
 * downloading it, or instead opening a record file from disk. TesteeId feeds the find command,
 * which fills FoundRecords newest first. SelectedRecord feeds the accept command, which downloads
 * the chosen scan with progress and cancellation. The IsFindingRecords and IsDownloading flags
 * gate both commands through their CanExecute checks, so their setters re-raise CanExecuteChanged.
 * A successful download or a chosen file raises InputCompleted to registered handlers before
 * calling the matching constructor callback.
 */
using Gallabex;
using Gallabex.BaseDataTypes;
using Gallabex.Communication;
using Gallabex.Communication.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Gallabex.Lab.Properties;
using System.Windows.Threading;

using IoPath = System.IO.Path;

internal sealed class ScanRecordBrowserViewModel : ObservableObject
{
    private static readonly Logger Log = new Logger(StringTable.Resolve(1922812362));

    private readonly IServiceProvider svcs;
    private readonly OrgUnitCodeFilter orgCodeFilter;
    private readonly Action<ScanIdentity> onDownloadComplete;
    private readonly Action<string> browse;
    /// <summary>
    /// Set only while a download runs; CancelDownload cancels through it, and the download's
    /// finally block clears it.
    /// </summary>
    private CancellationTokenSource cancelTokenSrc;
    /// <summary>
    /// Private event, reached through AddLoadedHandler and RemoveLoadedHandler; raised after a
    /// download succeeds or a file path is chosen.
    /// </summary>
    private event EventHandler InputCompleted;
    private string testeeId;
    private bool isBusy;
    private ScanRecord[] records;
    private ScanRecord selectedRecord;
    private bool isDownloading;
    private double downloadProgress;
    private readonly RelayCommand findRecords;
    private readonly RelayCommand browser;
    private readonly RelayCommand accept;

    public ScanRecordBrowserViewModel(IServiceProvider svcs, OrgUnitCodeFilter orgCodeFilter, Action<ScanIdentity> onDownloadComplete, Action<string> browse)
    {
        this.svcs = svcs;
        this.orgCodeFilter = orgCodeFilter;
        this.onDownloadComplete = onDownloadComplete;
        this.browse = browse;

        this.accept = new RelayCommand(AcceptSelectedAsync, CanAccept);
        this.browser = new RelayCommand(Browser, null);
        this.findRecords = new RelayCommand(FindRecords, CanFind);
    }

    internal void AddLoadedHandler(EventHandler handler)
    {
        InputCompleted += handler;
    }

    internal void RemoveLoadedHandler(EventHandler handler)
    {
        InputCompleted -= handler;
    }

    public string TesteeId
    {
        get { return testeeId; }
        set
        {
            if (base.SetProperty(value, ref testeeId, "TesteeId"))
                findRecords.RaiseCanExecuteChanged();
        }
    }

    public bool IsFindingRecords
    {
        get { return isBusy; }
        private set
        {
            if (base.SetProperty(value, ref isBusy, "IsFindingRecords"))
            {
                findRecords.RaiseCanExecuteChanged();
                accept.RaiseCanExecuteChanged();
            }
        }
    }

    public IEnumerable<ScanRecord> FoundRecords
    {
        get { return records; }
        private set
        {
            // Copies into an array so the lazy sorted sequence from FindRecords runs once and the
            // bound list stays fixed.
            base.SetProperty(value == null ? null : value.ToArray(), ref records, "FoundRecords");
        }
    }

    public ScanRecord SelectedRecord
    {
        get { return selectedRecord; }
        set
        {
            base.SetProperty<ScanRecord>(value, ref selectedRecord, "SelectedRecord");
            // Raised even when the value did not change, so the accept command refreshes on every
            // selection.
            accept.RaiseCanExecuteChanged();
        }
    }

    public bool IsDownloading
    {
        get { return isDownloading; }
        private set
        {
            if (base.SetProperty<Boolean>(value, ref isDownloading, "IsDownloading"))
                accept.RaiseCanExecuteChanged();
        }
    }

    public Double DownloadProgress
    {
        get { return downloadProgress; }
        private set { base.SetProperty<Double>(value, ref downloadProgress, "DownloadProgress"); }
    }

    public ICommand FindRecordsCommand { get { return findRecords; } }
    public ICommand BrowseCommand { get { return browser; } }
    public ICommand AcceptSelectedCommand { get { return accept; } }

    public async void AcceptSelectedAsync()
    {
        // Relies on CanAccept having ensured a selection before the command runs.
        var scanDescr = SelectedRecord.GetDescriptor();

        var bapi = svcs.ResolveRequiredService<IScanServiceClient>();
        // A fresh source for each download; CancelDownload reaches this one until the finally
        // block clears it.
        cancelTokenSrc = new CancellationTokenSource();

        DownloadProgress = 0.0;
        IsDownloading = true;
        bool downloaded;
        try
        {
            downloaded = await bapi.DownloadScan(scanDescr, cancelTokenSrc.Token, progress =>
            {
                // The callback queues each progress value onto the dispatcher, so the bound
                // property is set on the dispatcher's thread.
                DispatcherExtensions.BeginInvokeOnDispatcher(svcs.ResolveRequiredService<Dispatcher>(), () => { DownloadProgress = progress; }, DispatcherPriority.Normal);
            });
        }
#pragma warning disable CA1031 // Do not catch general exception types
        catch (OperationCanceledException)
        {
            Log.Info("Canceled");
            // Cancellation ends quietly: the finally block still resets state, but no error is
            // shown and no callback runs.
            return;
        }
        catch (Exception)
        {
            // Any other failure is treated like an unsuccessful download and reported below as a
            // server error.
            downloaded = false;
        }
#pragma warning restore CA1031 // Do not catch general exception types
        finally
        {
            IsDownloading = false;
            cancelTokenSrc = null;
        }

        if (!downloaded)
        {
            svcs.ResolveService<IUserInteractionService>()?.ShowErrorMessage(Gallabex.Lab.Properties.Resources.ServerError, null);
            return;
        }

        // Handlers run before the completion callback receives the downloaded scan's identity.
        ThreadPoolExtensions.RaiseEvent(InputCompleted, this);
        onDownloadComplete(scanDescr.ScanIdentity);
    }

    public bool CancelDownload()
    {
        cancelTokenSrc?.Cancel();
        // Always reports true, whether or not a download was running.
        return true;
    }

    private void Browser()
    {
        // Optional; when present it supplies the dialog's starting folder and remembers the folder
        // of the chosen file.
        var folderHistoryService = this.svcs.ResolveService<VisualizationSettings>();
        var uiService = this.svcs.ResolveRequiredService<IUserInteractionService>();
        this.svcs.ResolveRequiredService<IScanServiceClient>();
        var path = uiService.SelectFileToOpen(Gallabex.Lab.Properties.Resources.OpenRecordDialogDescription,
                                              folderHistoryService?.GetSettingName(),
                                              Gallabex.Lab.Properties.Resources.RecordsFileFilter);

        // An empty path means no file was chosen, so nothing changes.
        if (!String.IsNullOrEmpty(path))
        {
            if (folderHistoryService != null)
                folderHistoryService.SetSettingName(IoPath.GetDirectoryName(path));

            ThreadPoolExtensions.RaiseEvent(InputCompleted, this);

            browse(path);
        }
    }

    private async void FindRecords()
    {
        // An invalid id is cleaned by keeping only characters found in a resolved string table
        // entry, then checked again; the cleaned text is written back to TesteeId so the view
        // shows it.
        if (!PersonIdentity.IsValid(TesteeId))
        {
            var idText = new StringBuilder();
            foreach (var ch in TesteeId)
                if (StringTable.Resolve(1922805320).IndexOf(ch) >= 0)
                    idText.Append(ch);

            TesteeId = idText.ToString();
            if (string.IsNullOrEmpty(TesteeId) || !PersonIdentity.IsValid(TesteeId))
            {
                // Still invalid after cleaning, so it beeps and skips the service call.
                Console.Beep();
                return;
            }
        }

        var bapi = svcs.ResolveRequiredService<IScanServiceClient>();
        var uiService = svcs.ResolveService<IUserInteractionService>();

        IsFindingRecords = true;
        try
        {
            IDisposable busyCursor = uiService?.PushWaitCursor();
            ScanDescriptor[] results;
            try
            {
                // The service call runs on the thread pool so the UI stays responsive; the wait
                // cursor is removed in finally whether the call succeeds or throws.
                results = await Task.Run(() => bapi.GetScanList(new PersonIdentity(TesteeId), orgCodeFilter));
            }
            finally
            {
                busyCursor?.Dispose();
            }

            // An empty result still replaces FoundRecords below, clearing any earlier list.
            if (results.Length == 0 && uiService != null)
                uiService.ShowMessage(Gallabex.Lab.Properties.Resources.NoRecordsFound, null, false);
            // Sorts newest capture first; for example, scans captured on the 3rd and the 5th list
            // the 5th on top.
            FoundRecords = results.OrderByDescending(a => a.ScanIdentity.CapturedAt).Select(a => new ScanRecord(a));
        }
#pragma warning disable CA1031 // Do not catch general exception types
        catch (Exception)
        {
            uiService?.ShowErrorMessage(Gallabex.Lab.Properties.Resources.ServerError, null);
        }
#pragma warning restore CA1031 // Do not catch general exception types
        finally
        {
            // Reset here so the find and accept commands become available again after either
            // success or failure.
            IsFindingRecords = false;
        }
    }

    private bool CanAccept()
    {
        // Accept needs a selection, with no find or download in progress.
        return (SelectedRecord != null) && !IsFindingRecords && !IsDownloading;
    }

    private bool CanFind()
    {
        // Also keeps FindRecords from running on a null or blank id when it is invoked through the
        // command.
        return (!String.IsNullOrWhiteSpace(TesteeId) && !IsFindingRecords);
    }

    /// <summary>
    /// Wraps one descriptor for display; DateTime gives its capture time formatted for the current
    /// culture.
    /// </summary>
    public sealed class ScanRecord
    {
        private readonly ScanDescriptor desc;

        public ScanRecord(ScanDescriptor desc)
        {
            this.desc = desc;
        }

        public ScanDescriptor GetDescriptor() { return desc; }

        public ScanIdentity GetScanIdentity() { return GetDescriptor().ScanIdentity; }

        public OrgUnitCode GetOwnerOrgUnit() { return GetDescriptor().OwnerOrgUnit; }

        public String DateTime { get { return ReportFormatting.ToFormattedDate(GetScanIdentity().CapturedAt, System.Globalization.CultureInfo.CurrentCulture); } }
    }
}
