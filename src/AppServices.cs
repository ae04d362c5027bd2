using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using App.Views;
using Gallabex;
using Gallabex.Authentication;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.Communication.Shared;
using Gallabex.Lab.Properties;
using Gallabex.PostureAssessment;
using Gallabex.Utilities.Wpf;
using Microsoft.Win32;
using PdfSharp.Drawing;

/// <summary>
/// The main window's model: sign-in, the scan that is open, the toolbar commands that open the
/// program's windows, and the dialogs, messages and busy indication the view models ask for.
/// </summary>
internal sealed class AppServices : ObservableObject, IUserInteractionService
{
    private static readonly Logger Log = new Logger(nameof(AppServices));

    /// <summary>
    /// The program's own preferences in the registry.
    /// </summary>
    public static readonly RegistrySettingsStore SettingsStore = new RegistrySettingsStore(nameof(AppServices), true);

    private readonly IServiceProvider services;
    private readonly AutoUpdateHandler updateHandler;
    private readonly CommandLineOptions options;
    private readonly UserStatusModel userStatus;
    private readonly ScenePresenter scene;

    private ScanIdentity scanIdentity;
    private OrgUnitCode scanOrgUnit;
    private ReportFactory reportFactory;
    private PlaybackController player = PlaybackController.Instance;

    public AppServices(IServiceProvider services, AuthenticationContext authenticationContext, App.Views.ProductInfo productInfo, AutoUpdateHandler updateHandler, CommandLineOptions options, ScenePresenter scene)
    {
        this.services = services;
        this.updateHandler = updateHandler;
        this.options = options;
        this.scene = scene;
        userStatus = new UserStatusModel(authenticationContext, () => services.ResolveRequiredService<IServiceLocator>().GetUserService(), this);

        // RenamePersonDialog has no view of its own; it shares the scan confirmation window.
        ElementResolver.RegisterFactory(model => model is RenamePersonDialog ? new ScanAccessibilityWindow() : null);

        OpenRecordCommand = new RelayCommand(OpenRecord, () => userStatus.IsAuthenticated);
        ShowSettingsCommand = new RelayCommand(ShowSettings, () => userStatus.IsAuthenticated);
        ShowAboutCommand = new RelayCommand(() => GetWindowService().ShowModalFor(productInfo), null);
        ShowLogCommand = new RelayCommand(() => ShowLogRequested?.Invoke(this, EventArgs.Empty), null);
        CloseRecordCommand = new RelayCommand(CloseRecord, HasRecord);
        ShowSummaryReportCommand = new RelayCommand(() => ShowReport(ReportKind.Summary), HasRecord);
        ShowBiomechReportCommand = new RelayCommand(() => ShowReport(ReportKind.Biomech), HasRecord);
        ShowFeedbackCommand = new RelayCommand(ShowFeedback, HasRecord);
        ShowScoreCommand = new RelayCommand(ShowScore, HasRecord);
        DeleteScanCommand = new RelayCommand(DeleteScan, HasRecord);
        MoveScanCommand = new RelayCommand(MoveScan, HasRecord);
        RenamePersonCommand = new RelayCommand(RenamePerson, HasRecord);
        ExportReportDataCommand = new RelayCommand(ExportReportData, HasRecord);
        SaveRecordAsCommand = new RelayCommand(SaveRecordAs, HasRecord);
        ExportTrackingPointsDataCommand = new RelayCommand(ExportTrackingPointsData, HasRecord);
        userStatus.AddAuthenticationChangedHandler((sender, e) =>
        {
            // The settings are kept under the signed-in user's login and read for the user's org
            // unit; signing out clears both.
            VisualizationSettings settings = services.ResolveRequiredService<VisualizationSettings>();
            settings.SetKey(userStatus.UserInfo?.Login);
            settings.SetUserUnit(userStatus.UserInfo?.BelongsToOrgUnit?.Code);
            OpenRecordCommand.RaiseCanExecuteChanged();
            ShowSettingsCommand.RaiseCanExecuteChanged();
        });
    }

    /// <summary>
    /// Raised when the user asks for the trace log; the main window shows it.
    /// </summary>
    public event EventHandler ShowLogRequested;

    /// <summary>
    /// The signed-in user, with the sign-out command.
    /// </summary>
    public UserStatusModel UserStatus => userStatus;

    /// <summary>
    /// The main window's 3D view, with its view commands.
    /// </summary>
    public ScenePresenter Scene => scene;

    /// <summary>
    /// Plays the open scan's exercise in the 3D view; the empty player while no scan is open.
    /// </summary>
    public PlaybackController Player
    {
        get { return player; }
        private set { SetProperty(value, ref player); }
    }

    public RelayCommand OpenRecordCommand { get; }
    public RelayCommand ShowSettingsCommand { get; }
    public RelayCommand ShowAboutCommand { get; }
    public RelayCommand ShowLogCommand { get; }
    public RelayCommand CloseRecordCommand { get; }
    public RelayCommand ShowSummaryReportCommand { get; }
    public RelayCommand ShowBiomechReportCommand { get; }
    public RelayCommand ShowFeedbackCommand { get; }
    public RelayCommand ShowScoreCommand { get; }
    public RelayCommand DeleteScanCommand { get; }
    public RelayCommand MoveScanCommand { get; }
    public RelayCommand RenamePersonCommand { get; }
    public RelayCommand ExportReportDataCommand { get; }
    public RelayCommand SaveRecordAsCommand { get; }
    public RelayCommand ExportTrackingPointsDataCommand { get; }
    public ICommand CheckForUpdateCommand => updateHandler.CheckForUpdateCommand;
    public ICommand ConfirmUpdateInstallationCommand => updateHandler.ConfirmUpdateInstallationCommand;

    /// <summary>
    /// True for a command-line argument that names an existing scan file to open at start.
    /// </summary>
    public static bool IsScanCheckToken(string argument)
    {
        return argument != null && !argument.StartsWith("-", StringComparison.Ordinal) && File.Exists(argument);
    }

    /// <summary>
    /// Signs the user in, starts the update check and opens the scan named on the command line.
    /// False when sign-in failed or was cancelled; the main window then closes.
    /// </summary>
    public async Task<bool> InitializeAsync()
    {
        if (!await userStatus.TrySignInAsync(false))
        {
            return false;
        }
        updateHandler.OnAppStarted();
        if (options.GetSource() != null)
        {
            await OpenRecordFileAsync(options.GetSource());
        }
        else if (options.GetIdentity() != null)
        {
            await OpenScanAsync(options.GetIdentity());
        }
        return true;
    }

    /// <summary>
    /// Called when the main window is about to close.
    /// </summary>
    public void CloseRequested()
    {
        updateHandler.OnAppExiting();
    }

    /// <summary>
    /// An error the user can act on (an ApplicationException, or a failed or refused server call)
    /// is shown as a message and the crash is cancelled; anything else goes on to the crash report.
    /// </summary>
    public void HandleCrash(ThreadCancelEventArgs e)
    {
        Exception exception = (e.ExceptionObject as Exception).UnwrapException();
        if (exception is ApplicationException || exception is AbortException)
        {
            this.ShowUserError(exception);
            e.Cancel = true;
        }
    }

    private IShowWindowService GetWindowService()
    {
        return services.ResolveRequiredService<IShowWindowService>();
    }

    private bool HasRecord()
    {
        return reportFactory != null;
    }

    private void OpenRecord()
    {
        var browser = new ScanRecordBrowserViewModel(services, userStatus.UsableOrgUnitsFilter, identity => OpenScanAsync(identity), path => OpenRecordFileAsync(path));
        GetWindowService().ShowModalFor(browser);
    }

    /// <summary>
    /// Opens a scan downloaded from the server into the local store.
    /// </summary>
    private async Task OpenScanAsync(ScanIdentity identity)
    {
        Record loaded;
        OrgUnitCode orgUnit;
        try
        {
            IScanServiceClient client = services.ResolveRequiredService<IScanServiceClient>();
            var stored = await client.GetScanMetadataAsync(identity, CancellationToken.None);
            if (stored == null)
            {
                // Not stored locally: downloaded first, as the scan browser does.
                ScanDescriptor descriptor = (await client.GetScanList(identity.PersonIdentity, userStatus.UsableOrgUnitsFilter)).First(d => d.ScanIdentity == identity);
                await client.DownloadScan(descriptor, CancellationToken.None, null);
                stored = await client.GetScanMetadataAsync(identity, CancellationToken.None);
            }
            orgUnit = stored.Item1?.GetOrgUnitCode();
            using (Stream stream = await client.OpenScanStream(identity))
            {
                if (stream == null)
                {
                    throw new ApplicationException(Resources.ReadRecordFailed);
                }
                loaded = new BinaryReader(stream).ReadRecord(null);
            }
        }
        catch (Exception e)
        {
            Log.Warning(e, "Opening scan " + identity + " failed");
            ShowErrorMessage(Resources.OpenRecordIdentityFailed);
            return;
        }
        SetScan(loaded, identity, orgUnit);
    }

    private async Task OpenRecordFileAsync(string path)
    {
        Record loaded;
        try
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                loaded = await Task.Run(() =>
                {
                    Record read = reader.ReadRecord(null);
                    // Preparing the record gives its frames the working joint store that the
                    // post-processed points stored beside the file are imported into; the
                    // analysis assigns the exercises afterwards.
                    new CaptureProcessor(read);
                    SessionLoader.LoadSession(path, read, Log);
                    return read;
                });
            }
        }
        catch (Exception e)
        {
            Log.Warning(e, "Opening file " + path + " failed");
            ShowErrorMessage(Resources.OpenRecordFailed);
            return;
        }
        SetScan(loaded, new ScanIdentity(loaded.GetSubject()?.GetIdentity() ?? PersonIdentity.Unknown, loaded.GetCapturedAt()), null);
    }

    /// <summary>
    /// Analyses the record; the reports and the feedback are made from that analysis. The 3D view
    /// gets the visualization settings' style.
    /// </summary>
    private void SetScan(Record loaded, ScanIdentity identity, OrgUnitCode orgUnit)
    {
        ReportFactory factory = null;
        VisualizationStyleSettings style = null;
        try
        {
            DoLongBackgroundAction(() =>
            {
                factory = new ReportFactory(loaded, null, new PersonPhoto());
                style = services.ResolveRequiredService<VisualizationSettings>().LoadVisualizationAsync().GetAwaiter().GetResult();
            }, Resources.PreparingReport, false);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Analysing scan " + identity + " failed");
            ShowErrorMessage(Resources.ErrorAnalyzingScan);
            return;
        }
        scene.ApplyFrame(style);
        ShowScan(factory, identity, orgUnit);
    }

    private void CloseRecord()
    {
        ShowScan(null, null, null);
    }

    /// <summary>
    /// Makes the analysed scan the open one, or none for null, and refreshes the commands that
    /// need one. The 3D view shows the scan's first exercise that has frames, with a player over
    /// it; the previous player is disposed.
    /// </summary>
    private void ShowScan(ReportFactory factory, ScanIdentity identity, OrgUnitCode orgUnit)
    {
        reportFactory = factory;
        scanIdentity = identity;
        scanOrgUnit = orgUnit;
        services.ResolveRequiredService<VisualizationSettings>().SetScanUnit(orgUnit);
        Player.Dispose();
        scene.SetRecord(factory?.Record());
        ExerciseRecord exercise = factory?.Record().Exercises.FirstOrDefault(e => e.GetSetCount() > 0);
        scene.SetSource(exercise);
        if (exercise == null)
        {
            Player = PlaybackController.Instance;
        }
        else
        {
            AssessmentBundle bundle = factory.Bundle();
            PostureFrameSequence frames = PostureFrameSequence.Create(exercise, factory.Analysis().GetContext(), bundle.GetTrackedPoints(exercise.GetExerciseId()), bundle.GetOrderedResults(exercise.GetExerciseId()));
            Player = new PlaybackController(exercise, scene.Scene, services.ResolveService<Dispatcher>(), frames);
        }
        foreach (RelayCommand command in new[] { CloseRecordCommand, ShowSummaryReportCommand, ShowBiomechReportCommand, ShowFeedbackCommand, ShowScoreCommand, DeleteScanCommand, MoveScanCommand, RenamePersonCommand, ExportReportDataCommand, SaveRecordAsCommand, ExportTrackingPointsDataCommand })
        {
            command.RaiseCanExecuteChanged();
        }
    }

    private void ShowReport(ReportKind kind)
    {
        IPageDocument document;
        try
        {
            document = reportFactory.CreateReport(kind, reportFactory.Record().GetLanguage() ?? CultureInfo.CurrentUICulture.ToLanguage());
        }
        catch (Exception e)
        {
            Log.Warning(e, "Creating report " + kind + " failed");
            ShowErrorMessage(Resources.GenerateReportFailed);
            return;
        }
        GetWindowService().ShowWindowFor(new ReportViewModel(document, kind, scanIdentity, services));
    }

    private async void ShowFeedback()
    {
        PageNavigator navigator;
        try
        {
            navigator = new PageNavigator(services)
            {
                Record = reportFactory.Record(),
                TrackingPointsCalc = reportFactory.Analysis().GetContext(),
                AssessmentBundle = reportFactory.Bundle(),
                FeedbackData = reportFactory.CreateSupplement(null),
                VisualizationSettings = await services.ResolveRequiredService<VisualizationSettings>().LoadVisualizationAsync(),
            };
        }
        catch (Exception e)
        {
            Log.Warning(e, "Creating feedback failed");
            ShowErrorMessage(Resources.GenerateFeedbackFailed);
            return;
        }
        GetWindowService().ShowModalFor(navigator);
    }

    private async void ShowScore()
    {
        MadrsScores scores;
        try
        {
            scores = await services.ResolveRequiredService<IScanServiceClient>().GetMADRSDataAsync(scanIdentity);
        }
        catch (Exception e)
        {
            this.ShowUserError(e);
            return;
        }
        if (scores == null || !scores.Total.HasValue)
        {
            ShowMessage(Resources.NoMadrsMessage, Resources.NoMadrsTitle, false);
            return;
        }
        GetWindowService().ShowModalFor(new ScoreSummary(scores));
    }

    private void DeleteScan()
    {
        if (GetWindowService().ShowModalFor(new DeleteScanDialog(scanIdentity, services)) == true)
        {
            ShowMessage(Resources.ScanHasBeenDeleted, null, false);
            CloseRecord();
        }
    }

    private void MoveScan()
    {
        var dialog = new MoveScanDialog(scanIdentity, services, scanOrgUnit);
        if (GetWindowService().ShowModalFor(dialog) == true)
        {
            scanOrgUnit = dialog.NewOrgUnitCode;
            ShowMessage(Resources.ScanHasBeenMoved, null, false);
        }
    }

    private void RenamePerson()
    {
        var dialog = new RenamePersonDialog(scanIdentity, services);
        if (GetWindowService().ShowModalFor(dialog) == true)
        {
            scanIdentity = new ScanIdentity(dialog.NewPersonIdentity, scanIdentity.CapturedAt);
            ShowMessage(Resources.ScanHasBeenRenamed, null, false);
        }
    }

    /// <summary>
    /// Writes the open scan's assessment as tab-separated values, headed by the scan's org unit.
    /// </summary>
    private void ExportReportData()
    {
        SaveToFile(Resources.ExportReportDataDialogTitle, Resources.ExportDataFilter, path => new TableReportWriter(reportFactory.Record(), reportFactory.Bundle(), scanOrgUnit?.ToString()).WriteToFile(path));
    }

    /// <summary>
    /// Writes the open record to a scan file.
    /// </summary>
    private void SaveRecordAs()
    {
        SaveToFile(Resources.RecordSaveAsDescription, Resources.RecordsFileFilter, path =>
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.WriteRecord(reportFactory.Record(), null);
            }
        });
    }

    /// <summary>
    /// Writes the open scan's tracking points as tab-separated values.
    /// </summary>
    private void ExportTrackingPointsData()
    {
        SaveToFile(Resources.ExportTrackingPointsDataDialogTitle, Resources.ExportDataFilter, path => reportFactory.Bundle().ExportToFile(path));
    }

    /// <summary>
    /// Asks for the file to write, then writes it; a failure is logged and shown.
    /// </summary>
    private void SaveToFile(string title, string filter, Action<string> write)
    {
        string path = null;
        try
        {
            path = SelectFileToSave(title, null, null, filter);
            if (path == null)
            {
                return;
            }
            write(path);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Writing " + path + " failed");
            ShowErrorMessage(Resources.ExportDataErrorMessage, Resources.ExportDataErrorDialogCaption);
        }
    }

    private void ShowSettings()
    {
        var editor = new SettingsEditorViewModel(services.ResolveRequiredService<VisualizationSettings>(), this);
        GetWindowService().ShowModalFor(editor);
    }

    private static Window GetOwnerWindow()
    {
        return Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;
    }

    public string SelectFileToOpen(string title, string initialDirectory, string filter)
    {
        var dialog = new OpenFileDialog { Title = title, InitialDirectory = initialDirectory, Filter = filter };
        return dialog.ShowDialog(GetOwnerWindow()) == true ? dialog.FileName : null;
    }

    public string SelectFileToSave(string title, string fileName, string initialDirectory, string filter)
    {
        var dialog = new SaveFileDialog { Title = title, FileName = fileName, InitialDirectory = initialDirectory, Filter = filter };
        return dialog.ShowDialog(GetOwnerWindow()) == true ? dialog.FileName : null;
    }

    public void ShowErrorMessage(string message, string title = null)
    {
        MessageBox.Show(GetOwnerWindow(), message, title ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public void ShowMessage(string message, string title, bool isWarning)
    {
        MessageBox.Show(GetOwnerWindow(), message, title ?? string.Empty, MessageBoxButton.OK, isWarning ? MessageBoxImage.Warning : MessageBoxImage.Information);
    }

    public IDisposable PushWaitCursor()
    {
        Cursor previous = Mouse.OverrideCursor;
        Mouse.OverrideCursor = Cursors.Wait;
        return ThreadPoolExtensions.CreateDisposable(() => Mouse.OverrideCursor = previous);
    }

    public void DoLongBackgroundAction(Action action, string message, bool canCancel)
    {
        WaitWithBusyWindow(Task.Run(action), message, canCancel);
    }

    public void DoLongUIAction(Func<Task> action, string message, bool canCancel)
    {
        WaitWithBusyWindow(action(), message, canCancel);
    }

    /// <summary>
    /// Shows the busy window modally until the task ends, then rethrows the task's exception.
    /// The window cannot be closed while the task runs.
    /// </summary>
    private static void WaitWithBusyWindow(Task task, string message, bool canCancel)
    {
        if (!task.IsCompleted)
        {
            var busyWindow = new BusyWindow { ShowCancel = canCancel, Owner = GetOwnerWindow() };
            if (message != null)
            {
                busyWindow.Message = message;
            }
            busyWindow.Closing += (sender, e) => e.Cancel = !task.IsCompleted;
            task.ContinueWith(t => busyWindow.Close(), TaskScheduler.FromCurrentSynchronizationContext());
            busyWindow.ShowDialog();
        }
        task.GetAwaiter().GetResult();
    }

    public void PrintReport(IPageDocument document, bool userPageRangeEnabled, bool currentPageEnabled, int currentPage)
    {
        var dialog = new PrintDialog
        {
            UserPageRangeEnabled = userPageRangeEnabled,
            CurrentPageEnabled = currentPageEnabled,
            MinPage = 1,
            MaxPage = (uint)document.PageCount,
            PageRange = new PageRange(1, document.PageCount),
        };
        if (dialog.ShowDialog() != true)
        {
            return;
        }
        int first = 0;
        int last = document.PageCount - 1;
        if (dialog.PageRangeSelection == PageRangeSelection.CurrentPage)
        {
            first = last = currentPage;
        }
        else if (dialog.PageRangeSelection == PageRangeSelection.UserPages)
        {
            first = dialog.PageRange.PageFrom - 1;
            last = dialog.PageRange.PageTo - 1;
        }
        var pages = new FixedDocument();
        for (int i = first; i <= last; i++)
        {
            IPageSource page = document[i];
            XSize size = PageExtensions.GetDimensions(page, XGraphicsUnit.Presentation);
            var drawing = new DrawingGroup();
            using (DrawingContext context = drawing.Open())
            {
                ImageWriter.DrawRecursive(page, context, DrawContext.Print);
            }
            var fixedPage = new FixedPage { Width = size.Width, Height = size.Height };
            fixedPage.Children.Add(new System.Windows.Controls.Image { Source = new DrawingImage(drawing), Width = size.Width, Height = size.Height });
            var content = new PageContent();
            ((IAddChild)content).AddChild(fixedPage);
            pages.Pages.Add(content);
        }
        dialog.PrintDocument(pages.DocumentPaginator, document.Title);
    }
}
