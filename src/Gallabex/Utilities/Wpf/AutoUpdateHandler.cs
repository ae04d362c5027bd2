using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Gallabex.Utilities.Wpf.Properties;

namespace Gallabex.Utilities.Wpf
{
	/// <summary>
	/// Implementation of <see cref="IUpdateHandler"/> that uses an <see cref="UpdateChecker"/> for checking for updates.
	/// If the URL for downloading the updated installer has been specified as well, the installer is
	/// downloaded and launched when the user confirms the installation.
	/// </summary>
	public sealed class AutoUpdateHandler : UpdateHandlerBase
	{
		#region private fields

		private readonly UpdateChecker versionManager;
		private CancellationTokenSource cancellation;
		private bool launchUpdater;
		private bool installerPreloaded;
		/// <summary>
		/// Starts true, so no exit prompt appears until InstallationStateChanged sees
		/// HasLatestChanged.
		/// </summary>
		private bool installerPreloading = true;

		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AutoUpdateHandler"/> class.
		/// </summary>
		/// <param name="manager">
		/// The version manager installed for this update handler.
		/// </param>
		public AutoUpdateHandler(UpdateChecker manager)
		{
			versionManager = manager;

			// Setting installerPreloaded sends OnUIReady past the "update already known" branch,
			// so a forced check always contacts the server. CanExecute tests only the version URI,
			// but Execute does nothing unless the download URI is set too.
			this.checkForUpdate = new RelayCommand(
			                                               	delegate ()
		                                                      {
		                                                      	if (versionManager.GetVersionUri() == null ||
		                                                      	    versionManager.GetDownloadUri() == null)
		                                                      	{
		                                                      		return;
		                                                      	}
		                                               		
			                                                    this.IsInstallationRequested = false;
			                                               		installerPreloaded = true;
			                                               		RaiseShowUI();
			                                               	}, delegate { return versionManager.GetVersionUri() != null; });
			this.confirmUpdateInstallation = new RelayCommand(
			                                    	delegate
			                                    	{
			                                    		if (UpdateIsAvailable())
			                                    		{
			                                    			// installerPreloaded is left false, so OnUIReady
			                                    			// shows the known update without contacting the
			                                    			// server.
			                                    			this.IsInstallationRequested = false;
			                                    			RaiseShowUI();
			                                    		}
			                                    	}, UpdateIsAvailable);
		}

		#endregion

		/// <summary>
		/// The key stays private so that only this class can set IsUpdateAvailable, and it does so
		/// only in InstallationStateChanged.
		/// </summary>
		private static readonly DependencyPropertyKey IsUpdateAvailablePropertyKey =
			DependencyProperty.RegisterReadOnly("IsUpdateAvailable", typeof(bool), typeof(AutoUpdateHandler), new PropertyMetadata(false));

		/// <summary>
		/// Backing store for the dependency property <see cref="IsUpdateAvailable"/>.
		/// </summary>
		public static readonly DependencyProperty IsUpdateAvailableProperty = IsUpdateAvailablePropertyKey.DependencyProperty;

		/// <summary>
		/// Gets the version manager that was used to set up this instance.
		/// </summary>
		public UpdateChecker VersionManager
		{
			get { return versionManager; }
		}

		/// <summary>
		/// Gets a value indicating whether a newer version is available.
		/// </summary>
		public bool IsUpdateAvailable
		{
			get { return (bool)GetValue(IsUpdateAvailableProperty); }
			private set { SetValue(IsUpdateAvailablePropertyKey, value); }
		}

		private readonly RelayCommand checkForUpdate;

		/// <summary>
		/// Gets the command that can be used to force checking for updates.
		/// </summary>
		public ICommand CheckForUpdateCommand
		{
			get { return checkForUpdate; }
		}

		private readonly RelayCommand confirmUpdateInstallation;

		/// <summary>
		/// Gets the command that can be used to confirm the installation of a previously found update.
		/// </summary>
		public ICommand ConfirmUpdateInstallationCommand
		{
			get { return confirmUpdateInstallation; }
		}

		/// <summary>
		/// Signals that the user interface has been loaded and is ready to interact with the user.
		/// </summary>
		public override void OnUIReady()
		{
			VerifyAccess();
			if (IsInstallationRequested)
			{
				DownloadNewVersion();
			}
			else if (UpdateIsAvailable() && !installerPreloaded)
			{
				FoundUpdateServerVersion();
			}
			else
			{
				//check version eventhough an update can be installed, if no installation is requested
				installerPreloaded = false;
				CheckForUpdatesOnServer();
			}
		}

		/// <summary>
		/// Signals that the application has started.
		/// </summary>
		public void OnAppStarted()
		{
			VerifyAccess();
			if (versionManager.GetVersionUri() == null)
			{
				return;
			}

			// CheckIfDue runs on a worker thread. The result goes back through the Dispatcher
			// because InstallationStateChanged sets a dependency property and raises
			// CanExecuteChanged, and both belong to the UI thread. A faulted or cancelled check is
			// ignored and leaves the state unchanged.
			Task<bool>.Factory.StartNew(versionManager.CheckIfDue).ContinueWith(a=> 
			 {
				 if(a.Status == TaskStatus.RanToCompletion)
				 {
					 Dispatcher.Invoke(new Action(InstallationStateChanged));
				 }
			 });
		}

		/// <summary>
		/// Signals that the application is exiting.
		/// </summary>
		public void OnAppExiting()
		{
			VerifyAccess();
			// The user is prompted on exit when an installation was requested, or when an update
			// is known that has not yet been announced. FoundUpdateServerVersion sets
			// installerPreloading back to true.
			if (IsInstallationRequested || (UpdateIsAvailable() && !installerPreloading))
			{
				launchUpdater = true;
				RaiseShowUI();
			}
		}

		/// <summary>
		/// Occurs when this <see cref="IUpdateHandler"/> would like to show a user interface element.
		/// </summary>
		public event EventHandler<EventArgs> ShowUI;

		private void RaiseShowUI()
		{
			if (ShowUI != null)
			{
				ShowUI(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Occurs when this <see cref="IUpdateHandler"/> would like to exit the currently running application.
		/// </summary>
		public event EventHandler<EventArgs> ExitApp;

		private void RaiseExitApp()
		{
			if (ExitApp != null)
			{
				ExitApp(this, EventArgs.Empty);
			}
		}

		private void UpdateServerCheckDone(Task<bool> result)
		{
			// The completion handler runs on the UI thread. It clears the field so that a later
			// Cancel finds it null and does not signal a disposed source.
			cancellation.Dispose();
			cancellation = null;
			IsInProgress = false;
			InstallationStateChanged();
			if (result.IsCanceled)
			{
				return;
			}
			// A newer version is announced even when the task faulted or returned false. Only when
			// nothing newer is known does the outcome pick the message.
			if (versionManager.IsLatestNewer())
			{
				FoundUpdateServerVersion();
			}
			else if (result.IsFaulted)
			{
				StatusText = string.Format(Resources.AutoUpdateUnexpectedCheckError, result.Exception.Message);
			}
			else if (!result.Result)
			{
				StatusText = Resources.AutoUpdateErrorAccessingServer;
			}
			else
			{
				StatusText = Resources.AutoUpdateNoNewVersion;
			}
		}

		private void UpdateProcessDone(Task<bool> task)
		{
			cancellation.Dispose();
			cancellation = null;
			IsInProgress = false;
			switch (task.Status)
			{
				case TaskStatus.RanToCompletion:
					if (task.Result)
					{
						RaiseHideUI();
					}
					else
					{
						StatusText = Resources.AutoUpdateErrorDownloadingInstaller;
					}
					break;
				case TaskStatus.Faulted:
					StatusText = string.Format(Resources.AutoUpdateErrorDownloadingInstaller2, task.Exception.Message);
					break;
				case TaskStatus.Canceled:
					RaiseHideUI();
					break;
			}
		}

		private void FoundUpdateServerVersion()
		{
			IsInProgress = false;
			StatusText = string.Format(Resources.AutoUpdateNewVersion, versionManager.GetLatestVersion());
			installerPreloading = true;
		}

		private void DownloadNewVersion()
		{
			if (versionManager.GetDownloadUri() == null)
			{
				return;
			}
			IsInProgress = true;
			IsProgressKnown = true;
			Progress = 0;
			StatusText = string.Format(Resources.AutoUpdateDownloadingInstaller, versionManager.GetLatestVersion());

			// Progress<T> captures the current synchronization context, so UpdateProgressValue is
			// called on the UI thread.
			Progress<double> progress = new Progress<double>(UpdateProgressValue);

			this.cancellation = new CancellationTokenSource();
			CancellationToken cancellationToken = this.cancellation.Token;

			// Passing the token to StartNew makes a cancel before the task starts end it as
			// Canceled without calling LaunchDownload. The continuation runs in every final state
			// and passes the task to UpdateProcessDone on the UI thread.
			Task.Factory.StartNew(() => versionManager.LaunchDownload(progress, cancellationToken), cancellationToken)
				.ContinueWith(task => Dispatcher.Invoke(new Action<Task<bool>>(this.UpdateProcessDone), task));
		}

		private void CheckForUpdatesOnServer()
		{
			if (versionManager.GetVersionUri() == null)
			{
				return;
			}
			IsInProgress = true;
			IsProgressKnown = false;
			StatusText = Resources.AutoUpdateCommunicating;

			this.cancellation = new CancellationTokenSource();
			CancellationToken cancellationToken = this.cancellation.Token;

			Task.Factory.StartNew(() => versionManager.DownloadLatestVersion(cancellationToken), cancellationToken)
				.ContinueWith(task => Dispatcher.Invoke(new Action<Task<bool>>(this.UpdateServerCheckDone), task));
		}

		/// <summary>
		/// Requests the installation of the update that was found, downloading the installer if the
		/// application is about to exit.
		/// </summary>
		protected override void RequestUpdateInstallation()
		{
			// Outside the exit path this only marks the request and exits. OnAppExiting then sees
			// IsInstallationRequested, sets launchUpdater and shows the UI again, and OnUIReady
			// starts the download.
			if (this.CanRequestUpdateInstallation())
			{
				this.IsInstallationRequested = true;
				if (launchUpdater)
				{
					DownloadNewVersion();
				}
				else
				{
					RaiseHideUI();
					RaiseExitApp();
				}
			}
		}

		/// <summary>
		/// Can be overridden to define custom auto-update behaviour when <see cref="CancelCommand"/> is used.
		/// </summary>
		protected override void Cancel()
		{
			if (cancellation != null)
			{
				cancellation.Cancel();
			}
			RaiseHideUI();
		}

		private bool UpdateIsAvailable()
		{
			return versionManager.IsLatestNewer();
		}

		/// <summary>
		/// Determines whether the installation of an update can be requested at the moment.
		/// </summary>
		/// <returns>
		/// <c>true</c> if a newer version is available and no installation or other operation is pending; <c>false</c> otherwise.
		/// </returns>
		protected override bool CanRequestUpdateInstallation()
		{
			return versionManager.IsLatestNewer() && !IsInstallationRequested && !IsInProgress;
		}

		private void InstallationStateChanged()
		{
			// installerPreloading is only cleared here. FoundUpdateServerVersion sets it again.
			if (versionManager.HasLatestChanged())
			{
				installerPreloading = false;
			}
			IsUpdateAvailable = versionManager.IsLatestNewer();
			UpdateInstallationCommands();
		}

		/// <summary>
		/// Updates the state of the installation related commands.
		/// </summary>
		protected override void UpdateInstallationCommands()
		{
			confirmUpdateInstallation.RaiseCanExecuteChanged();
			base.UpdateInstallationCommands();
		}

		/// <summary>
		/// Requests hiding the user interface element of this handler.
		/// </summary>
		protected override void RaiseHideUI()
		{
			// Clearing launchUpdater here means a later installation request outside the exit path
			// raises ExitApp instead of downloading.
			launchUpdater = false;
			base.RaiseHideUI();
		}
	}
}
