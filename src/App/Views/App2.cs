/*
 * Entry point and composition root of a WPF application. Main creates the app, loads its XAML and
 * runs it. The constructor sets an AppContext switch, adds an in-memory trace listener, hooks
 * crash events and starts temp-file cleanup in the background. OnStartup builds the product info,
 * the update handler, authentication, installation data, an API client factory, settings and scan
 * storage. It registers them by type in a dictionary, read through the nested ServiceLocator, and
 * shows a ShellWindow whose DataContext is the resulting AppServices. The scene presenter and the
 * settings are disposed together on exit.
 */
namespace App.Views
{
    using Gallabex.Authentication;
    using Gallabex.Installation;
    using Gallabex.Storage;
    using Gallabex.Utilities.Wpf;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    internal sealed class App2 : Application
    {
        /// <summary>
        /// Stopped last in OnExit, after base.OnExit has run.
        /// </summary>
        private readonly CrashReporter crashReporter = new CrashReporter();
        /// <summary>
        /// Assigned near the end of OnStartup; it stays null if startup fails before that point,
        /// which is why OnExit checks it.
        /// </summary>
        private IDisposable disposable;
        /// <summary>
        /// Assigned by SetUpAutoUpdate, which must run before AppServices is built because
        /// AppServices receives this field. It is also the DataContext of the update window.
        /// </summary>
        private AutoUpdateHandler autoUpdateHandler;
        private bool contentLoaded;

        public App2()
        {
            AppContext.SetSwitch(StringTable.Resolve(0x729bf02c), true);
            Trace.Listeners.Add(new MemoryTraceListener(0x3e8));
            // The crash handler is subscribed before Start, so it is already attached once the
            // crash handler begins.
            AppCrashHandler.AppCrash += new EventHandler<ThreadCancelEventArgs>(this.OnAppCrash);
            AppCrashHandler.Start(() => new OptionsWindow(), 1);
            // Cleanup runs on the thread pool so startup does not wait for it, and the returned
            // task is not awaited.
            Task.Run(new Action(TempFileHelper.CleanUpTempFiles));
        }

        private void OnAppCrash(object sender, ThreadCancelEventArgs e)
        {
            // A crash that arrives before OnStartup sets the window's DataContext, or with no main
            // window at all, is not passed on.
            AppServices dataContext = base.MainWindow?.DataContext as AppServices;
            if (dataContext != null)
            {
                dataContext.HandleCrash(e);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            object[] arguments = new object[2];
            arguments[0] = this;
            arguments[1] = e;
            // Runs before any service is created, receiving the application and the startup
            // arguments together with the manifest stream.
            ResourceLoader.GetSharedStore().Execute(ResourceLoader.GetManifestStream(), "d+=eYR[]\\4", arguments);

            CommandLineOptions options = CommandLineOptions.Parse(e.Args);
            // No command-line option names an edition, so the current one is used.
            ProductInfo productInfo = this.GetProductInfo(null);
            this.SetUpAutoUpdate(productInfo);
            ShellWindow window = new ShellWindow();
            InstallationRepository installationRepository = CreateInstallationRepository(productInfo);
            AuthenticationContext authenticationContext = CreateAuthenticationContext(window, productInfo);
            // Receives the installation repository so the installation id can be looked up later,
            // and the entry assembly version for request headers.
            IServiceLocator serviceLocator = CreateServiceLocator(productInfo, authenticationContext, installationRepository, UpdateChecker.GetEntryAssemblyVersion());
            VisualizationSettings settings = CreateVisualizationSettings(productInfo, serviceLocator);
            IScansStorage storage = CreateScanStorage(productInfo);
            // ServiceLocator keeps a reference to this dictionary, not a copy, so the entry added
            // after AppServices is built can still be resolved.
            Dictionary<Type, object> services = new Dictionary<Type, object>();
            services.Add(typeof(Dispatcher), base.Dispatcher);
            services.Add(typeof(IShowWindowService), new WindowService());
            services.Add(typeof(IScanServiceClient), new ScanRepository(storage, serviceLocator, authenticationContext));
            services.Add(typeof(IServiceLocator), serviceLocator);
            services.Add(typeof(VisualizationSettings), settings);
            ScenePresenter scene = new ScenePresenter(window.GetViewModel());
            AppServices appServices = new AppServices(new ServiceLocator(services), authenticationContext, productInfo, this.autoUpdateHandler, options, scene);
            // The view models' dialogs, messages and busy indication go through the main window's
            // model, which is built over the services above.
            services.Add(typeof(Gallabex.IUserInteractionService), appServices);
            // Disposes the scene before the settings when OnExit runs.
            this.disposable = ThreadPoolExtensions.CreateDisposable(() => {
                scene.Dispose();
                settings.Dispose();
            });
            // Setting the DataContext before Show lets the first render bind to AppServices, and
            // from here on OnAppCrash can reach it.
            window.DataContext = appServices;
            base.MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// Null, empty or whitespace input returns the current product info. Any other input is
        /// matched without regard to case against four edition names in turn, and the first match
        /// wins. For example, an edition of "  " returns ProductInfo.Current, while an unmatched
        /// name throws ApplicationException with the name appended to the message.
        /// </summary>
        private ProductInfo GetProductInfo(string edition)
        {
            if (string.IsNullOrWhiteSpace(edition))
            {
                return ProductInfo.Current;
            }
            if (StringTable.Resolve(0x729bf0bf).Equals(edition, StringComparison.InvariantCultureIgnoreCase))
            {
                return ProductInfo.GetStandardEdition();
            }
            if (StringTable.Resolve(0x729bf0ad).Equals(edition, StringComparison.InvariantCultureIgnoreCase))
            {
                return ProductInfo.GetProEdition();
            }
            if (StringTable.Resolve(0x729bf0a2).Equals(edition, StringComparison.InvariantCultureIgnoreCase))
            {
                return ProductInfo.GetTrialEdition();
            }
            if (StringTable.Resolve(0x729bf094).Equals(edition, StringComparison.InvariantCultureIgnoreCase))
            {
                return ProductInfo.GetEnterpriseEdition();
            }
            throw new ApplicationException(StringTable.Resolve(0x729bf083) + edition);
        }

        private void Configure(ProductInfo productInfo, CommandLineOptions options)
        {
            object[] arguments = new object[3];
            arguments[0] = this;
            arguments[1] = productInfo;
            arguments[2] = options;
            ResourceLoader.GetSharedStore().Execute(ResourceLoader.GetManifestStream(), "ZgaKUR[]\\4", arguments);
        }

        /// <summary>
        /// The cast throws if Evaluate returns an object that is not an IServiceProvider.
        /// </summary>
        private static IServiceProvider CreateServiceProvider(Window window, ProductInfo productInfo, UpdateChecker updateChecker) => 
            ((IServiceProvider) ResourceLoader.GetSharedStore().Evaluate(ResourceLoader.GetManifestStream(), "jTV0FR[]\\4", new object[] { window, productInfo, updateChecker }));

        /// <summary>
        /// Uses the Company value as the data folder: a relative value such as "X" becomes the
        /// Personal folder path joined with X, while a rooted path is used as it is.
        /// CreateDirectory builds any missing parents and does nothing if the folder exists, so the
        /// repeated calls from the factories are harmless.
        /// </summary>
        private static string GetDataDirectory(ProductInfo productInfo)
        {
            string path = productInfo.Company();
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path);
            }
            Directory.CreateDirectory(path);
            return path;
        }

        private static IScansStorage CreateScanStorage(ProductInfo productInfo)
        {
            string path = Path.Combine(GetDataDirectory(productInfo), StringTable.Resolve(0x729bf0d2));
            Directory.CreateDirectory(path);
            return new ScanStore(path, null);
        }

        private static AuthenticationContext CreateAuthenticationContext(Window owner, ProductInfo productInfo)
        {
            // The user cache file lives in the same data directory as the settings and scans.
            string userFile = Path.Combine(GetDataDirectory(productInfo), AuthService.CacheFileName);
            AuthService authService = new AuthService(productInfo.Author(), productInfo.Website(), productInfo.Contact(), productInfo.License(), userFile);
            authService.SetParentWindow(owner);
            return new AuthenticationContext(authService);
        }

        private static IServiceLocator CreateServiceLocator(ProductInfo productInfo, IAuthenticationContext authenticationContext, InstallationRepository installationRepository, Version version)
        {
            string apiBaseAddress = productInfo.Description();
            // The id lookup is passed as a lambda, so TryGetId runs each time the header source
            // calls it and not when this object is built.
            AuthorizationHeaderSource innerClient = new AuthorizationHeaderSource(authenticationContext, () => installationRepository.TryGetId(), productInfo.ProductName, version);
            return new ApiClientFactory(apiBaseAddress, innerClient);
        }

        private static InstallationRepository CreateInstallationRepository(ProductInfo productInfo) => 
            new InstallationRepository(productInfo.Company());

        private static VisualizationSettings CreateVisualizationSettings(ProductInfo productInfo, IServiceLocator serviceLocator)
        {
            SettingsStore settingsStore = new SettingsStore(Path.Combine(GetDataDirectory(productInfo), SettingsStore.DatabaseFileName));
            // GetOrgService is passed as a delegate, so the settings decide when the organization
            // service is created.
            return new VisualizationSettings(settingsStore, new Func<ISettingsClient>(serviceLocator.GetOrgService));
        }

        private void SetUpAutoUpdate(ProductInfo productInfo)
        {
            Version version = UpdateChecker.GetEntryAssemblyVersion();
            UpdateChecker updateChecker;
            if (!string.IsNullOrEmpty(productInfo.Trademark()) && (!string.IsNullOrEmpty(productInfo.Copyright()) && (version.Major != 0)))
            {
                updateChecker = new UpdateChecker();
                updateChecker.SetVersionUri(new Uri(productInfo.Copyright()));
                updateChecker.SetDownloadUri(new Uri(productInfo.Trademark()));
            }
            else
            {
                updateChecker = UpdateChecker.CreateDisabled();
            }
            this.autoUpdateHandler = new AutoUpdateHandler(updateChecker);
            this.autoUpdateHandler.ShowUI += new EventHandler<EventArgs>(this.OnShowUpdateUI);
            // Exiting for an update closes the main window, and only if one exists.
            this.autoUpdateHandler.ExitApp += (sender, e) => {
                if (base.MainWindow != null)
                {
                    base.MainWindow.Close();
                }
            };
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (this.disposable != null)
            {
                this.disposable.Dispose();
            }
            base.OnExit(e);
            // The crash reporter is stopped after the Exit event raised by base.OnExit.
            this.crashReporter.Stop();
        }

        private void OnShowUpdateUI(object sender, EventArgs e)
        {
            // Shown modally and owned by the main window, so this call blocks until the update
            // window closes.
            MainWindow2 updateWindow = new MainWindow2();
            updateWindow.DataContext = this.autoUpdateHandler;
            updateWindow.Owner = base.MainWindow;
            updateWindow.ShowDialog();
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeAppComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(StringTable.Resolve(0x729bf0c3), UriKind.Relative);
                LoadComponent(this, resourceLocator);
            }
        }

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread, DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App2 app = new App2();
            app.InitializeAppComponent();
            // Run starts the dispatcher loop and raises Startup, which calls OnStartup.
            app.Run();
        }

        /// <summary>
        /// Resolves services by exact type: a null type throws, while an unregistered type or a
        /// null dictionary returns null.
        /// </summary>
        private sealed class ServiceLocator : IServiceProvider
        {
            private readonly IReadOnlyDictionary<Type, object> services;

            public ServiceLocator(IReadOnlyDictionary<Type, object> services)
            {
                this.services = services;
            }

            public object GetService(Type serviceType)
            {
                if (serviceType == null)
                {
                    throw new ArgumentNullException(StringTable.Resolve(0x729bf037));
                }
                if (this.services == null)
                {
                    return null;
                }
                object service = null;
                return !this.services.TryGetValue(serviceType, out service) ? null : service;
            }
        }

        internal static class Features
        {
            internal static class FeatureSwitches
            {
                private static readonly RegistrySettingsStore settingsStore = new RegistrySettingsStore(StringTable.Resolve(0x729bf180), true);
                /// <summary>
                /// The setting defaults to false.
                /// </summary>
                public static readonly IDescribedValue<bool> AutoUpdateEnabled = new DescribedValue<bool>(false, StringTable.Resolve(0x729bf1ec));
            }
        }

        private static class ConsoleNative
        {
            [DllImport("kernel32.dll", EntryPoint = "FreeConsole")]
            public static extern bool FreeConsole();
            [DllImport("kernel32.dll", EntryPoint = "AttachConsole")]
            public static extern bool AttachConsole(int processId);
        }
    }
}
