using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Gallabex.Utilities.Wpf
{
    /// <summary>
    /// Enables the handling of application crashes in WPF applications. Provides events to customize the behavior in
    /// case of an application crash.
    /// </summary>
    public sealed class AppCrashHandler
    {
        /// <summary>
        /// Field to store the path of the temporary app crash log.
        /// </summary>
        private static readonly string fld_appCrashLogFile = Path.Combine(Path.GetTempPath(),
                                                                       Assembly.GetEntryAssembly().GetName().Name +
                                                                       "-CrashLog.txt");

        /// <summary>
        /// Backing field for the AppCrash event.
        /// </summary>
        private static EventHandler<ThreadCancelEventArgs> fld_AppCrash;

        /// <summary>
        /// Backing field for the Running property.
        /// </summary>
        private static bool fld_Running;

        /// <summary>
        /// Function which creates the AppCrashWindow instance.
        /// </summary>
        private static System.Func<Window> fld_reportWindowFactory;

        /// <summary>
        /// This shutdown code is used when the app crash handler shuts down the process.
        /// </summary>
        private static int fld_shutdownCode;

        /// <summary>
        /// Records log information about problems with the app crash handler.
        /// </summary>
        private static Logger fld_logger = new Logger(StringTable.Resolve(1922777311));

        /// <summary>
        /// Backing field for the ReportText property.
        /// </summary>
        private string fld_ReportText;

        /// <summary>
        /// Backing field for the SendReportCommand property.
        /// </summary>
        private readonly RelayCommand fld_sendReport;

        /// <summary>
        /// Backing field for the SendRequested event.
        /// </summary>
        private EventHandler fld_SendRequested;

        /// <summary>
        /// Prevents from being constructed.
        /// </summary>
        private AppCrashHandler()
        {
            // The command is only enabled when its parameter is a non-empty string; see
            // SendReportCanExecute.
            this.fld_sendReport = new RelayCommand(SendReportExecuted, SendReportCanExecute);
        }

        /// <summary>
        /// Gets the path of the app crash log file.
        /// </summary>
        public static string LogFilePath
        {
            // Fixed once per process from the entry assembly name in the temp folder, so every
            // report of one program is appended to the same file.
            get { return fld_appCrashLogFile; }
        }

        /// <summary>
        /// Gets a value indicating whether the AppCrashHandler is currently running.
        /// </summary>
        public static bool Running
        {
            get { return fld_Running; }
        }

        /// <summary>
        /// Start handling of application crashes. Any unhandled exception will be cought and gets passed to methods of 
        /// this class.
        /// </summary>
        /// <param name="reportWindowFactory">Function which creates the AppCrashWindow instance.</param>
        /// <param name="shutdownCode">The shutdown code to use when the process gets terminated on exception.</param>
        public static void Start(System.Func<Window> reportWindowFactory, int shutdownCode = 1)
        {
            // Factory and shutdown code are replaced on every call, but the handlers below are
            // attached only once. A later Start call therefore changes what the already attached
            // handlers use.
            fld_reportWindowFactory = reportWindowFactory;
            fld_shutdownCode = shutdownCode;

            if (!Running)
            {
                // Application.Current must exist when Start is called. Marking the exception
                // handled stops WPF from ending the process itself. The process ends through
                // HandleApplicationCrash, unless an AppCrash subscriber cancels, in which case the
                // dispatcher keeps running.
                Application.Current.DispatcherUnhandledException += (o, args) =>
                {
                    HandleApplicationCrash(args.Exception, args.Dispatcher.Thread);
                    args.Handled = true;
                };

                // This event runs on the thread that threw, so the current thread is the faulting
                // one. ExceptionObject need not be an Exception, which is why the report code
                // takes object. The runtime still terminates the process after this event, so
                // cancelling AppCrash cannot keep it alive here.
                AppDomain.CurrentDomain.UnhandledException += (o, args) =>
                {
                    Thread exceptionThread = Thread.CurrentThread;
                    HandleApplicationCrash(args.ExceptionObject, exceptionThread);
                };

                fld_Running = true;
            }
        }

        /// <summary>
        /// Gets raised when the app crash gets handled within AppCrashHandler. You can intercept the handling and use 
        /// an own implementation.
        /// </summary>
        public static event EventHandler<ThreadCancelEventArgs> AppCrash
        {
            add
            {
                // Lock-free add. The swap only succeeds if no other thread replaced the delegate
                // since it was read; otherwise the loop retries with the newer value.
                EventHandler<ThreadCancelEventArgs> crash, newHandler;
                do
                {
                    crash = fld_AppCrash;
                    newHandler = (EventHandler<ThreadCancelEventArgs>)Delegate.Combine(crash, value);
                } while (Interlocked.CompareExchange(ref fld_AppCrash, newHandler, crash) != crash);
            }
            remove
            {
                // Same compare-and-swap retry as in add, so concurrent add and remove calls never
                // lose a handler.
                EventHandler<ThreadCancelEventArgs> crash, newHandler;
                do
                {
                    crash = fld_AppCrash;
                    newHandler = (EventHandler<ThreadCancelEventArgs>)Delegate.Remove(crash, value);
                } while (Interlocked.CompareExchange(ref fld_AppCrash, newHandler, crash) != crash);
            }
        }

        /// <summary>
        /// Handles the application crash.
        /// </summary>
        /// <param name="exc">The exception describing the crash.</param>
        /// <param name="exceptionThread">The thread on which the exception occured.</param>
        private static void HandleApplicationCrash(object exc, Thread exceptionThread)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            // When called off the UI thread, hand the work to the UI thread so the window can be
            // owned by the main window. This is skipped if the UI thread is in wait, sleep or
            // join, because a synchronous Invoke could then block forever. With no application or
            // dispatcher, "?? true" means the crash is handled on the current thread.
            if (!(dispatcher?.CheckAccess() ?? true) &&
                ((dispatcher.Thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) != System.Threading.ThreadState.WaitSleepJoin))
            {
                dispatcher.Invoke(() => HandleApplicationCrash(exc, exceptionThread));
                return;
            }

            // Subscribers get the exception and thread and can set Cancel to suppress the report,
            // the log entry, the window and the exit.
            var args = new ThreadCancelEventArgs(exc, exceptionThread);
            RaiseAppCrashEvent(args);
            if (args.Cancel)
            {
                // The app crash event has been cancelled so don't try to display an exception report window.
                return;
            }

            // The report is built and logged before any UI is created, so a failure while showing
            // the window still leaves the entry in the log file.
            string reportText = BuildReport(exc, exceptionThread);

            // Write report to the temporary log file just in case we can't show the exception window.
            WriteReportToLogFile(reportText);

            var crashHandler = new AppCrashHandler {ReportText = reportText};

            // True only when a dispatcher exists and this is its thread.
            if (dispatcher?.CheckAccess() == true)
            {
                Window owner = Application.Current.MainWindow;
                ShowAppCrashWindow(crashHandler, owner);
                // Shutdown returns to this method; Environment.Exit below still ends the process.
                Application.Current?.Shutdown(fld_shutdownCode);
            }
            else
            {
                // No usable UI thread: the window runs on its own STA thread, because WPF windows
                // and the clipboard require STA. The owner is null because a window cannot be
                // owned by a window of another thread.
                using (var theThread = new DispatcherThread(false, ThreadPriority.Normal, StringTable.Resolve(1922777289), ApartmentState.STA))
                {
                    theThread.InvokeSync(() => ShowAppCrashWindow(crashHandler, null), DispatcherPriority.Normal);
                }
            }

            // Reached from both branches once the window has closed; this ends the process with
            // the code given to Start.
            Environment.Exit(fld_shutdownCode);
        }

        /// <summary>
        /// Raises the <see cref="AppCrash"/> Event.
        /// </summary>
        /// <param name="e">Event Arguments.</param>
        private static void RaiseAppCrashEvent(ThreadCancelEventArgs e)
        {
            // A throwing subscriber is logged and swallowed so that crash handling continues.
            // Cancel keeps whatever value was set before the throw.
            try
            {
                // Local copy, so a concurrent remove cannot change the delegate while it is being
                // raised.
                EventHandler<ThreadCancelEventArgs> h = fld_AppCrash;
                ThreadPoolExtensions.RaiseEvent(h, typeof(AppCrashHandler), e);
            }
            catch (Exception exc)
            {
                fld_logger.Warning(exc, "AppCrashHandler.RaiseAppCrashEvent: Unhandled Exception");
            }
        }

        /// <summary>
        /// Shows the window which displays exception information.
        /// </summary>
        /// <param name="ch">The AppCrashHandler whose report text to display.</param>
        /// <param name="owner">The owner window.</param>
        private static void ShowAppCrashWindow(AppCrashHandler ch, Window owner)
        {
            // Requires Start to have been called with a factory.
            Window crashWindow = fld_reportWindowFactory();

            crashWindow.DataContext = ch;
            // An Owner already set by the factory is kept. WPF refuses an owner that has never
            // been shown, hence the visibility check.
            if (crashWindow.Owner == null)
            {
                if (owner?.IsVisible == true)
                {
                    crashWindow.Owner = owner;
                }
            }

            // Executing the send command closes the window.
            ch.AttachSendRequestedHandler((s, e) => crashWindow.Close());

            // The report is put on the clipboard as soon as the window opens, even if the user
            // never sends it.
            Clipboard.SetText(ch.ReportText);
            crashWindow.ShowDialog();
        }

        /// <summary>
        /// Reads the last items of a exception log file. Reversed order, the last added item is the first in the
        /// returned array.
        /// </summary>
        /// <param name="count">The amount of log items to return.</param>
        /// <returns>A collection of log items. Reversed order, the last added item is the first returned item.</returns>
        public static string[] GetLastItemsReversedFromLogFile(int count)
        {
            // Returned unchanged when the file is missing, contains only white space, or cannot be
            // read. Any read error is logged, not thrown.
            string[] logItems = new string[0];

            try
            {
                if (File.Exists(LogFilePath))
                {
                    string logText;
                    // The whole file is read into memory. Opening fails, and is then logged, if
                    // another process holds it without read sharing.
                    using (FileStream stream = new FileStream(LogFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            logText = reader.ReadToEnd();
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(logText))
                    {
                        // Reverse before Take, so the result holds at most count items, newest
                        // first. A count of zero or less gives an empty array. The file is split
                        // on the divider line WriteReportToLogFile ends each entry with, so each
                        // item keeps its own header line.
                        logItems = logText
                            .Split(new[] { new string('-', 70) + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(item => item.StartsWith(Environment.NewLine) ? item : Environment.NewLine + item) // add Environment.NewLine at front so the item starts on its own line
                            .Where(item => !string.IsNullOrWhiteSpace(item))
                            .Reverse()
                            .Take(count)
                            .ToArray();
                    }
                }
            }
            catch (Exception exc)
            {
                fld_logger.Warning(exc, "AppCrashHandler.GetLastItemsReversedFromLogFile. File: " + LogFilePath);
            }

            return logItems;
        }

        /// <summary>
        /// Writes the full log into the temporary log file.
        /// </summary>
        /// <param name="report">The log text to write to a log file.</param>
        public static void WriteReportToLogFile(string report)
        {
            // Each entry is a header line with the local time in current culture format, the
            // report, a blank line, and a 70-dash divider line.
            string text = $"---------- {DateTime.Now} ----------" + Environment.NewLine
                        + report + Environment.NewLine
                        + Environment.NewLine
                        + new string('-', 70) + Environment.NewLine; // horizontal divider
            try
            {
                // AppendAllText creates the file if needed. A failure is only logged, so crash
                // handling is never stopped by the log.
                File.AppendAllText(LogFilePath, text, Encoding.UTF8);
            }
            catch (Exception exc)
            {
                fld_logger.Warning(exc, "AppCrashHandler.WriteReportToLogFile. File: " + LogFilePath);
            }
        }

        /// <summary>
        /// Writes <paramref name="exc"/> (and information about <paramref name="exceptionThread"/> to the
        /// <see cref="LogFilePath"/>.
        /// </summary>
        /// <param name="exc">Exception to be written.</param>
        /// <param name="exceptionThread">Thread where the exception occured. If null, current thread is used.</param>
        public static void WriteReportToLogFile(Exception exc, Thread exceptionThread = null)
        {
            // A null thread means the calling thread is reported.
            WriteReportToLogFile(BuildReport(exc, exceptionThread ?? Thread.CurrentThread));
        }

        /// <summary>
        /// Gets the text from the report.
        /// </summary>
        public string ReportText
        {
            get { return this.fld_ReportText; }

            private set { this.fld_ReportText = value; }
        }

        /// <summary>
        /// Gets the command which sends a crash report to a software associated e-mail applciation.
        /// </summary>
        public ICommand SendReportCommand
        {
            get { return this.fld_sendReport; }
        }

        /// <summary>
        /// Builds the exception report.
        /// </summary>
        /// <param name="exc">The exception which caused the application crash.</param>
        /// <param name="exceptionThread">The thread on which the exception occured.</param>
        /// <returns>The text of the exception report.</returns>
        private static string BuildReport(object exc, Thread exceptionThread)
        {
            // Section order: program, exception, thread, application, environment. Each section
            // ends with a blank line.
            var report = new StringBuilder();
            WriteProgramInformation(report);
            WriteExceptionInformation(report, exc);
            WriteExceptionThreadInformation(report, exceptionThread);
            WriteApplicationInformation(report);
            WriteEnvironmentInformation(report);

            return report.ToString();
        }

        /// <summary>
        /// Writes information about the calling executable into the report.
        /// </summary>
        /// <param name="report">A reference to the report StringBuilder.</param>
        private static void WriteProgramInformation(StringBuilder report)
        {
            AssemblyName assemblyName = Assembly.GetEntryAssembly().GetName();
            report.AppendFormat("Program:\t\t{0}, Version: {1}", assemblyName.Name, assemblyName.Version);
            report.AppendLine();
            report.AppendLine();
        }

        /// <summary>
        /// Writes information about an exception which caused the application to crash.
        /// </summary>
        /// <param name="report">A reference to the report StringBuilder.</param>
        /// <param name="exceptionObject">The exception which caused the application to crash.</param>
        private static void WriteExceptionInformation(StringBuilder report, object exceptionObject)
        {
            if (exceptionObject == null)
            {
                report.AppendLine("No exception available.");
                report.AppendLine();
                return;
            }

            report.AppendLine("Exception information:");
            // ToString covers type, message, inner exceptions and stack trace, and it also works
            // for non-Exception objects.
            report.AppendLine(exceptionObject.ToString());
            report.AppendLine();

            // Loader exceptions hold the per-type load failures and are listed in their own
            // section.
            if (exceptionObject is ReflectionTypeLoadException rexc)
                WriteReflectionTypeLoadExceptionInformation(report, rexc);
        }

        /// <summary>
        /// Writes detailed information about LoaderExceptions of a
        /// <see cref="ReflectionTypeLoadException"/> into the report.
        /// </summary>
        /// <param name="report">A reference to the report StringBuilder.</param>
        /// <param name="rexc">The ReflectionTypeLoadException causing the application crash.</param>
        private static void WriteReflectionTypeLoadExceptionInformation(StringBuilder report, ReflectionTypeLoadException rexc)
        {
            // LoaderExceptions can contain null entries.
            Exception[] loaderExceptions = rexc?.LoaderExceptions;

            if (loaderExceptions != null)
            {
                report.AppendLine("LoaderExceptions of ReflectionTypeLoadException:");
                AsyncEnumerableExtensions.ForEachPrevious(AsyncEnumerableExtensions.WhereHasValue(loaderExceptions), lExc => report.AppendLine(lExc.ToString()));
                report.AppendLine();
            }
        }

        /// <summary>
        /// Writes information about exception thread into the report.
        /// </summary>
        /// <param name="report">A reference to the report StringBuilder.</param>
        /// <param name="exceptionThread">The thread on which the exception occured.</param>
        private static void WriteExceptionThreadInformation(StringBuilder report, Thread exceptionThread)
        {
            if (exceptionThread == null)
            {
                report.AppendLine("No exception thread available.");
                report.AppendLine();
                return;
            }

            report.AppendLine("Exception thread information:");
            // A thread without a name shows an empty value.
            report.AppendFormat("Has managed thread id:\t{0}.", exceptionThread.ManagedThreadId);
            report.AppendLine();
            report.AppendFormat("Has name:\t\t{0}.", exceptionThread.Name);
            report.AppendLine();
            report.AppendFormat("Priority:\t\t{0}.", exceptionThread.Priority);
            report.AppendLine();
            report.AppendFormat("Is background:\t\t{0}.", exceptionThread.IsBackground);
            report.AppendLine();
            report.AppendFormat("Is thread pool thread:\t{0}.", exceptionThread.IsThreadPoolThread);
            report.AppendLine();
            report.AppendLine();
        }

        /// <summary>
        /// Writes application information into the report.
        /// </summary>
        /// <param name="report">A reference to the report StringBuilder.</param>
        private static void WriteApplicationInformation(StringBuilder report)
        {
            report.AppendLine("Application information:");
            report.AppendFormat("Command line:\t{0}.", Environment.CommandLine);
            report.AppendLine();
            report.AppendFormat("Running as 32Bit app:\t{0}.", !Environment.Is64BitProcess);
            report.AppendLine();
            report.AppendLine();
        }

        /// <summary>
        /// Writes environment information into the report.
        /// </summary>
        /// <param name="report">A reference to the report StringBuilder.</param>
        private static void WriteEnvironmentInformation(StringBuilder report)
        {
            report.AppendLine("Environment information:");
            report.AppendFormat("Runtime version:\t{0}.", Environment.Version);
            report.AppendLine();
            report.AppendFormat("Operating system:\t{0}, {1}.", Environment.OSVersion,
                                Environment.Is64BitOperatingSystem ? "X64" : "X86");
            report.AppendLine();
            report.AppendFormat("Processor count:\t\t{0}.", Environment.ProcessorCount);
            report.AppendLine();
            report.AppendLine();
        }

        /// <summary>
        /// Registers a handler attached by a view for the SendRequested event.
        /// </summary>
        /// <param name="handler">The handler for the event.</param>
        private void AttachSendRequestedHandler(EventHandler handler)
        {
            // Same compare-and-swap retry as the AppCrash event accessors.
            EventHandler sendRequested, newHandler;
            do
            {
                sendRequested = this.fld_SendRequested;
                newHandler = (EventHandler)Delegate.Combine(sendRequested, handler);
            } while (Interlocked.CompareExchange(ref this.fld_SendRequested, newHandler, sendRequested) !=
                     sendRequested);
        }

        /// <summary>
        /// Unregisters a handler attached by a view for the SendRequested event.
        /// </summary>
        /// <param name="handler">The handler for the event.</param>
        private void DetachSendRequestedHandler(EventHandler handler)
        {
            EventHandler sendRequested, newHandler;
            do
            {
                sendRequested = this.fld_SendRequested;
                newHandler = (EventHandler)Delegate.Remove(sendRequested, handler);
            } while (Interlocked.CompareExchange(ref this.fld_SendRequested, newHandler, sendRequested) !=
                     sendRequested);
        }

        /// <summary>
        /// Sends the crash report via software associated e-mail client.
        /// </summary>
        /// <param name="parameter">The sender email address.</param>
        private void SendReportExecuted(object parameter)
        {
            // The command parameter is the mail recipient; a non-string parameter gives null.
            var emailAddress = parameter as string;

            // Copy report text to clipboard.
            Clipboard.SetText(ReportText);

            // The mail body only asks the user to paste. The report itself reaches the mail
            // through the clipboard set above.
            string mailToUri = string.Format("mailto:{0}?subject={1}&body=--- Please paste your Clipboard below ---",
                                             emailAddress, Uri.EscapeDataString("Application Crash Report"));
            // A mailto URI is passed to the shell, which opens the registered mail program.
            Process.Start(mailToUri);

            // Notify view that the command has been executed.
            ThreadPoolExtensions.RaiseEvent(this.fld_SendRequested, this);
        }

        /// <summary>
        /// Identifies whether the SendReport command can be executed.
        /// </summary>
        /// <param name="parameter">A possible command parameter.</param>
        /// <returns>A value indicating whether the SendReport command can be executed.</returns>
        private static bool SendReportCanExecute(object parameter)
        {
            // A null, empty or non-string parameter disables sending.
            return !string.IsNullOrEmpty(parameter as string);
        }
    }
}
