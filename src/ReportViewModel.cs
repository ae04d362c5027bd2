/*
 * Presents a paged report document for viewing, with page navigation and a zoom mode, and lets the
 * user save, print or mail it. A freehand drawing kept on the report's main page is loaded from a
 * scan service client and uploaded back on a background-priority timer. The flags drawingDirty,
 * isSaving and isLoading are shared between the timer-driven save, the load and the
 * preview-changed handler, and they decide when an upload runs. Setting UserDrawingHost starts
 * this cycle, and Dispose ends it with one last save. Before a page is exported, the drawing is
 * copied into the main page's preview, and afterwards it is cleared through a disposable scope.
 */
using App.Views;
using Gallabex;
using Gallabex.BaseDataTypes;
using Gallabex.Lab;
using Gallabex.Lab.Properties;
using Gallabex.Utilities.Wpf;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

/// <summary>
/// Dispose must be called to stop the timer, which otherwise keeps ticking on the dispatcher.
/// </summary>
internal sealed class ReportViewModel : ObservableObject, IDisposable
{
	private static readonly Logger Log = new Logger(StringTable.Resolve(1922816600));
	private static readonly TimeSpan SaveInterval = TimeSpan.FromSeconds(10d);

	private readonly IPageDocument report;
	private readonly ReportKind reportKind;
	private readonly string title;
	private readonly ScanIdentity scanIdentity;
	private readonly IServiceProvider services;
	private int currentPageIndex;
	private readonly RelayCommand nextPageCommand;
	private readonly RelayCommand previousPageCommand;
	private ICommand saveReportAsCommand;
	private ICommand printReportCommand;
	private readonly RelayCommand mailReportCommand;
	private readonly DispatcherTimer saveTimer;
	private bool drawingDirty;
	private bool isSaving;
	private bool isLoading;
	private IPreviewSurface userDrawingHost;
	private ZoomMode zoomMode = ZoomMode.FitWidth;

	public ReportViewModel(IPageDocument report, ReportKind reportKind, ScanIdentity scanIdentity, IServiceProvider services)
	{
		this.report = report;
		this.reportKind = reportKind;
		this.scanIdentity = scanIdentity;
		this.services = services;
		title = report.Title;
		// The view opens on the main page, or on the first page (index 0) when there is none.
		currentPageIndex = report.GetMainPageIndexOrNull().GetValueOrDefault();
		SaveReportAsCommand = new RelayCommand(SaveReportAs, null);
		PrintReportCommand = new RelayCommand(PrintReport, null);
		mailReportCommand = new RelayCommand(MailReport, null);
		nextPageCommand = new RelayCommand(GoToNextPage, CanGoToNextPage);
		previousPageCommand = new RelayCommand(() => CurrentPageNumber--, CanGoToPreviousPage);
		// The timer is created stopped. Only the UserDrawingHost setter starts it, and only when
		// both a host and a scan identity are present.
		saveTimer = new DispatcherTimer(SaveInterval, DispatcherPriority.Background, SaveUserDrawing, ServiceProviderExtensions.ResolveRequiredService<Dispatcher>(services));
	}

	public void Dispose()
	{
		// The timer runs from the constructor on, so it is stopped even when no drawing host was set.
		saveTimer.Stop();
		// SaveUserDrawing still checks the dirty flag and the main page itself, so this final call
		// uploads nothing when the drawing is unchanged.
		if (scanIdentity != null && UserDrawingHost != null)
		{
			SaveUserDrawing(saveTimer, EventArgs.Empty);
		}
	}

	public IPageDocument Report
	{
		get { return report; }
	}

	public string Title
	{
		get { return title; }
	}

	public int PageCount
	{
		get { return report.PageCount; }
	}

	public bool IsMultiPage
	{
		get { return report.PageCount > 1; }
	}

	public bool HasMainPage
	{
		get { return report.GetMainPageIndexOrNull().HasValue; }
	}

	public bool UserDrawingNowAllowed
	{
		// Compares a nullable index with an int, so the result is false when the report has no
		// main page.
		get { return report.GetMainPageIndexOrNull() == currentPageIndex; }
	}

	public int CurrentPageNumber
	{
		get { return currentPageIndex + 1; }
		set
		{
			// Clamps to the range 1..PageCount and converts to a zero-based index. With 5 pages, 7
			// becomes index 4 and 0 becomes index 0. The property-changed notifications and
			// command refreshes below run only when the index really changes.
			int index = Math.Max(1, Math.Min(PageCount, value)) - 1;
			if (SetProperty(index, ref currentPageIndex, StringTable.Resolve(1922816578)))
			{
				OnPropertyChanged(StringTable.Resolve(1922819865));
				OnPropertyChanged(StringTable.Resolve(1922816682));
				nextPageCommand.RaiseCanExecuteChanged();
				previousPageCommand.RaiseCanExecuteChanged();
			}
		}
	}

	public IPageSource CurrentPage
	{
		get { return report[currentPageIndex]; }
	}

	public ICommand NextPageCommand
	{
		get { return nextPageCommand; }
	}

	public ICommand PreviousPageCommand
	{
		get { return previousPageCommand; }
	}

	public ZoomMode ZoomMode
	{
		get { return zoomMode; }
		set
		{
			// Raises change notifications for the three boolean zoom views too, so that bindings
			// to Zoom11, ZoomFitWidth and ZoomFitFull all refresh together.
			if (value != zoomMode)
			{
				SetProperty(value, ref zoomMode, StringTable.Resolve(1922816654));
				OnPropertyChanged(StringTable.Resolve(1922816767));
				OnPropertyChanged(StringTable.Resolve(1922816754));
				OnPropertyChanged(StringTable.Resolve(1922816735));
			}
		}
	}

	public bool Zoom11
	{
		get { return ZoomMode == ZoomMode.OneToOne; }
		set { ZoomMode = ZoomMode.OneToOne; }
	}

	public bool ZoomFitWidth
	{
		get { return ZoomMode == ZoomMode.FitWidth; }
		set { ZoomMode = ZoomMode.FitWidth; }
	}

	public bool ZoomFitFull
	{
		get { return ZoomMode == ZoomMode.FitFull; }
		set { ZoomMode = ZoomMode.FitFull; }
	}

	public ICommand SaveReportAsCommand
	{
		get { return saveReportAsCommand; }
		private set { saveReportAsCommand = value; }
	}

	private void SaveReportAs()
	{
		string fileName = report.GetTitleText();
		VisualizationSettings settings = ServiceProviderExtensions.ResolveService<VisualizationSettings>(services);
		string filter = GetFileFilter();
		IUserInteractionService ui = ServiceProviderExtensions.ResolveRequiredService<IUserInteractionService>(services);
		string path = ui.SelectFileToSave(Resources.ReportSaveAsDescription, fileName, settings != null ? settings.GetSettingName() : null, filter);
		if (!string.IsNullOrWhiteSpace(path))
		{
			if (settings != null)
			{
				// Stores the chosen folder so it can be passed back to the next save dialog.
				settings.SetSettingName(Path.GetDirectoryName(path));
			}
			SaveReportAs(path);
		}
	}

	private ReportFormat[] GetAvailableFormats()
	{
		// The drawing-bearing image format is offered only when a drawing exists and the main page
		// is the page being viewed. Otherwise a plain PNG of the current page is offered instead.
		if (UserDrawingHost == null || UserDrawingHost.GetPreview() == null || !UserDrawingNowAllowed)
		{
			return new ReportFormat[] { ReportFormat.PdfDocument, ReportFormat.CurrentPageAsPng };
		}
		return new ReportFormat[] { ReportFormat.ImageWithDrawings, ReportFormat.PdfDocument };
	}

	private string GetFileFilter()
	{
		return string.Join(StringTable.Resolve(1922805274), GetAvailableFormats().Select(format => ReportFormatExtensions.GetFullDescription(format)));
	}

	private void SaveReportAs(string path)
	{
		IUserInteractionService ui = ServiceProviderExtensions.ResolveRequiredService<IUserInteractionService>(services);
		try
		{
			using (ui.PushWaitCursor())
			{
				using (FileStream stream = File.Create(path))
				{
					string extension = Path.GetExtension(path);
					using (ApplyUserDrawing())
					{
						// The output type is chosen by a case-insensitive match on the file
						// extension. A match writes the current page as an image, with the drawing
						// already applied, and any other extension writes the whole document as
						// PDF.
						if (string.Compare(extension, StringTable.Resolve(1922795213), StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							PageExtensions.WriteScaledImage(CurrentPage, stream, 300);
						}
						else
						{
							WritePdf(stream);
						}
					}
				}
				// Runs only after the file stream has been closed. Any failure, including one from
				// File.Create, is logged and shown to the user.
				Process.Start(path);
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, StringTable.Resolve(1922816717) + path);
			ui.ShowErrorMessage(ex.Message, null);
		}
	}

	private void WritePdf(Stream stream)
	{
		ServiceProviderExtensions.ResolveRequiredService<IUserInteractionService>(services).DoLongBackgroundAction(() => Report.WriteTo(stream), null, false);
	}

	public ICommand PrintReportCommand
	{
		get { return printReportCommand; }
		private set { printReportCommand = value; }
	}

	private void PrintReport()
	{
		IUserInteractionService ui = ServiceProviderExtensions.ResolveRequiredService<IUserInteractionService>(services);
		using (ApplyUserDrawing())
		{
			// The drawing stays applied for the whole print call, and the current page index is
			// passed along with the report.
			ui.PrintReport(Report, true, true, currentPageIndex);
		}
	}

	public ICommand MailReportCommand
	{
		get { return mailReportCommand; }
	}

	private void MailReport()
	{
		// The drawing scope wraps the modal mail dialog, so attachments built through
		// CreateAttachment while the dialog is open include it.
		using (ApplyUserDrawing())
		{
			EmailReportViewModel mailViewModel = new EmailReportViewModel(scanIdentity, services, GetAvailableFormats(), CreateAttachment);
			PersonIdentity person = scanIdentity?.PersonIdentity;
			// Uses the explicit string conversion of the person identity, or an empty address when
			// there is no scan identity or person.
			mailViewModel.ToAddress = person != null ? (string)person : string.Empty;
			mailViewModel.Subject = report.Title;
			ServiceProviderExtensions.ResolveService<IShowWindowService>(services).ShowModalFor(mailViewModel, ModalResult.Cancel);
		}
	}

	private NamedBlob CreateAttachment(ReportFormat format)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			string name = report.GetTitleText() + ReportFormatExtensions.GetFormatLabel(format);
			switch (format)
			{
				case ReportFormat.PdfDocument:
					Report.WriteTo(stream);
					break;
				case ReportFormat.ImageWithDrawings:
					// Takes the main page, falling back to the current page when the report has
					// none. Any format not listed below throws NotSupportedException.
					PageExtensions.WriteScaledImage(report[report.GetMainPageIndexOrNull() ?? currentPageIndex], stream, 300);
					break;
				case ReportFormat.CurrentPageAsPng:
					PageExtensions.WriteScaledImage(report[currentPageIndex], stream, 300);
					break;
				default:
					throw new NotSupportedException();
			}
			// ToArray copies the bytes before the memory stream is disposed.
			return new NamedBlob(name, stream.ToArray());
		}
	}

	public IPreviewSurface UserDrawingHost
	{
		get { return userDrawingHost; }
		set
		{
			IPreviewSurface previous = userDrawingHost;
			if (SetProperty(value, ref userDrawingHost, StringTable.Resolve(1922817328)))
			{
				// Unhooks the old host so it no longer marks the drawing dirty.
				if (previous != null)
				{
					previous.RemovePreviewChangedHandler(OnPreviewChanged);
				}
				if (userDrawingHost != null && scanIdentity != null)
				{
					// LoadUserDrawing runs asynchronously and sets isLoading, which keeps timer
					// saves from running while the load is in progress.
					LoadUserDrawing();
					userDrawingHost.AddPreviewChangedHandler(OnPreviewChanged);
					saveTimer.Start();
				}
				else
				{
					saveTimer.Stop();
				}
				// Cleared on every host change, so swapping hosts does not trigger an upload by
				// itself.
				drawingDirty = false;
			}
		}
	}

	private void OnPreviewChanged(object sender, EventArgs e)
	{
		drawingDirty = true;
	}

	private async void SaveUserDrawing(object sender, EventArgs e)
	{
		// isSaving stops timer ticks from overlapping a slow upload.
		if (isSaving || isLoading || scanIdentity == null)
		{
			return;
		}
		if (!drawingDirty || UserDrawingHost == null || !HasMainPage)
		{
			return;
		}
		IScanServiceClient client = ServiceProviderExtensions.ResolveService<IScanServiceClient>(services);
		if (client == null)
		{
			return;
		}
		isSaving = true;
		try
		{
			try
			{
				byte[] pngData = null;
				// The preview is encoded to PNG on the calling thread, and only the upload moves
				// to the thread pool. When there is no preview, pngData stays null and is uploaded
				// as null.
				BitmapSource preview = UserDrawingHost.GetPreview();
				if (preview != null)
				{
					PngBitmapEncoder encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(preview));
					using (MemoryStream stream = new MemoryStream())
					{
						encoder.Save(stream);
						pngData = stream.ToArray();
					}
				}
				// Cleared before the await, so a change made during the upload sets the flag again
				// and is saved on a later tick. A failed upload also sets it again so the next
				// tick retries.
				drawingDirty = false;
				bool saved = await Task.Run(() => client.UploadReport(scanIdentity, reportKind, report.GetMainPageIndexOrNull().Value, pngData));
				if (!saved)
				{
					drawingDirty = true;
				}
			}
			catch (Exception ex)
			{
				// Logged only: this handler is async void, so a rethrow would end the process
				// instead of letting the next tick retry.
				Log.Warning(ex, StringTable.Resolve(1922816522));
				drawingDirty = true;
			}
		}
		finally
		{
			isSaving = false;
		}
	}

	private async void LoadUserDrawing()
	{
		if (!HasMainPage)
		{
			return;
		}
		IScanServiceClient client = ServiceProviderExtensions.ResolveService<IScanServiceClient>(services);
		if (client == null)
		{
			return;
		}
		isLoading = true;
		try
		{
			BinaryPayload payload = await client.GetReport(scanIdentity, reportKind, report.GetMainPageIndexOrNull().Value);
			byte[] data = payload.GetPayloadBytes();
			// A stored drawing is applied only when the host is still present and has no preview
			// yet, so it never overwrites drawing made while the request was pending.
			if (data != null && data.Length != 0 && UserDrawingHost != null && UserDrawingHost.GetPreview() == null)
			{
				using (MemoryStream stream = new MemoryStream(data, false))
				{
					try
					{
						// With OnLoad caching the image is fully read before the stream is
						// disposed, and only the first frame is used.
						PngBitmapDecoder decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
						UserDrawingHost.SetPreview(decoder.Frames[0]);
						// A payload that is not flagged is marked dirty, so the next timer tick
						// uploads it.
						drawingDirty = !payload.GetIsFlagged();
					}
					catch (FileFormatException ex)
					{
						Log.Warning(ex, StringTable.Resolve(1922816963));
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Logged only: this handler is async void, so a rethrow would end the process.
			Log.Warning(ex, "The stored drawing could not be loaded.");
		}
		finally
		{
			isLoading = false;
		}
	}

	private IDisposable ApplyUserDrawing()
	{
		int? mainPage = Report.GetMainPageIndexOrNull();
		if (mainPage.HasValue)
		{
			BitmapSource drawing = UserDrawingHost != null ? UserDrawingHost.GetPreview() : null;
			mainPage = Report.GetMainPageIndexOrNull();
			// Sets the main page's preview even when there is no drawing, which clears any earlier
			// image. A scope is returned only when a drawing was applied, and a null result is
			// valid in the callers' using statements.
			Report[mainPage.Value].SetPagePreview(drawing);
			if (drawing != null)
			{
				return new PageDrawingScope(Report);
			}
			return null;
		}
		return null;
	}

	private void GoToNextPage()
	{
		CurrentPageNumber++;
	}

	private bool CanGoToNextPage()
	{
		return CurrentPageNumber < PageCount;
	}

	private bool CanGoToPreviousPage()
	{
		return CurrentPageNumber > 1;
	}

	/// <summary>
	/// Clears the preview on every page of the document when disposed, not just on the main page.
	/// </summary>
	private sealed class PageDrawingScope : IDisposable
	{
		private readonly IPageDocument document;

		public PageDrawingScope(IPageDocument document)
		{
			this.document = document;
		}

		public void Dispose()
		{
			foreach (IPageSource page in document)
			{
				page.SetPagePreview(null);
			}
		}
	}
}
