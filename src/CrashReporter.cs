using System;
using System.Reflection;
using System.Text;
using Gallabex.Utilities.Wpf;

/// <summary>
/// Crash reporter
/// </summary>
public sealed class CrashReporter
{
    /// <summary>
    /// Nothing assigns it, so it stays null. Stop skips it; the report and crash handlers, which
    /// nothing calls or subscribes, would dereference it.
    /// </summary>
    private volatile IDocumentWriter _crashHandlerReportProvider = null;

    private void AppendAssemblyInformation(AssemblyName assemblyName, string errorData)
    {
        // A null assembly name is reported as text rather than failing.
        var assemblyText = assemblyName != null
            ? string.Format("{0} {1}", assemblyName.Name, assemblyName.Version)
            : "Calling assembly not found";

        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine("Assembly: " + assemblyText);
        stringBuilder.AppendLine("Build Configuration: " + errorData);
        stringBuilder.AppendLine("OS Version: " + Environment.OSVersion.VersionString);
        stringBuilder.AppendLine(string.Format("CRL Version: {0}", Environment.Version));
        stringBuilder.AppendLine(string.Format("CPU Architecture: {0}bit", Environment.Is64BitProcess ? 64 : 32));

        _crashHandlerReportProvider.WriteTo(stringBuilder.ToString());
    }

    /// <summary>
    /// Stops the session
    /// </summary>
    public void Stop()
    {
        // Unsubscribing first keeps a crash from flushing the writer after it is disposed below.
        AppCrashHandler.AppCrash -= HandleAppCrash;

        // Throws when no trace listener instance exists, before anything is flushed or disposed.
        var traceListener = MemoryTraceListener.GetInstance() ?? throw new InvalidOperationException("No loader was found to load the crash parameter.");
        traceListener.RemoveMessageLogged(HandleMessageLogged);

        // Flush runs before Dispose so buffered lines are written. Stop runs on exit and must
        // not throw, so a writer that was never set is skipped.
        _crashHandlerReportProvider?.Flush();
        _crashHandlerReportProvider?.Dispose();
    }

    private void HandleMessageLogged(object sender, MemoryTraceListener.TraceMessageEventArgs e)
    {
        _crashHandlerReportProvider.WriteTo(e.GetMessage());
    }

    private void HandleAppCrash(object sender, ThreadCancelEventArgs e)
    {
        _crashHandlerReportProvider.Flush();
    }
}
