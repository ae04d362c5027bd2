using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

/// <summary>
/// Writes trace messages which include the name of the module responsible for the message along with
/// its thread name or identifier.
/// </summary>
public sealed class Logger
{
	private readonly string moduleName;

	public Logger(string name)
	{
		this.moduleName = name;
	}

	public Logger(Type type)
		: this(type.Name)
	{
	}

	public string Name { get { return moduleName; } }

	/// Debug message. Trace Verbose
	[Conditional("DEBUG")]
	public void WriteDebug(string format)
	{
		// Calls vanish unless the caller compiles with DEBUG, arguments included; format is
		// written as text, not parsed.
		Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, StringTable.Resolve(1922777129), StringTable.Resolve(1922777110), moduleName, format));
	}
	
	/// Debug message. Trace Verbose
	[Conditional("DEBUG")]
	public void WriteDebug(string format, object[] args)
	{
		// A null args array goes straight to string.Format, which throws ArgumentNullException.
		string message = string.Format(CultureInfo.InvariantCulture, format, args);
		Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, StringTable.Resolve(1922777129), StringTable.Resolve(1922777110), moduleName, message));
	}

	/// Informative message. Trace Information
	public void Info(string format)
	{
		// Null args keeps format verbatim, so braces in it are never parsed.
		Trace.TraceInformation(FormatMessage(format, null));
	}
	
	/// Informative message. Trace Information
	public void Info(string format, object[] args)
	{
		Trace.TraceInformation(FormatMessage(format, args));
	}

	/// Informative message with an exception call stack. Trace Information
	public void Info(Exception exception, string format)
	{
		Trace.TraceInformation(FormatMessage(exception, format, null));
	}
	
	/// Informative message with an exception call stack. Trace Information
	public void Info(Exception exception, string format, object[] args)
	{
		Trace.TraceInformation(FormatMessage(exception, format, args));
	}

	/// Warning message. Trace Warning
	public void Warning(string format)
	{
		Trace.TraceWarning(FormatMessage(format, null));
	}
	
	/// Warning message. Trace Warning
	public void Warning(string format, object[] args)
	{
		Trace.TraceWarning(FormatMessage(format, args));
	}

	/// Warning message. Trace Warning
	public void Warning(Exception exception, string format)
	{
		Trace.TraceWarning(FormatMessage(exception, format, null));
	}
	
	/// Warning message. Trace Warning
	public void Warning(Exception exception, string format, object[] args)
	{
		Trace.TraceWarning(FormatMessage(exception, format, args));
	}

	/// Error message. Trace Error
	public void Error(string format)
	{
		Trace.TraceError(FormatMessage(format, null));
	}
	
	/// Error message. Trace Error
	public void Error(string format, object[] args)
	{
		Trace.TraceError(FormatMessage(format, args));
	}

	/// Error message. Trace Error
	public void Error(Exception exception, string format)
	{
		Trace.TraceError(FormatMessage(exception, format, null));
	}
	
	/// Error message. Trace Error
	public void Error(Exception exception, string format, object[] args)
	{
		Trace.TraceError(FormatMessage(exception, format, args));
	}

	private string FormatMessage(string format, object[] args)
	{
		// Invariant culture keeps numbers and dates the same on every locale.
		string message = (args == null) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
		Thread currentThread = Thread.CurrentThread;
		// Named threads show id and name, unnamed ones only the id.
		string threadName = (!string.IsNullOrEmpty(currentThread.Name)) ?
			string.Format(CultureInfo.InvariantCulture, StringTable.Resolve(1922777096), currentThread.ManagedThreadId, currentThread.Name) :
			currentThread.ManagedThreadId.ToString();
		return string.Format(CultureInfo.InvariantCulture, StringTable.Resolve(1922777208), moduleName, message, threadName);
	}

	private string FormatMessage(Exception exception, string format, object[] args)
	{
		// The exception must be non-null; its ToString includes the stack trace and inner
		// exceptions.
		string exceptionString = exception.ToString().Replace(StringTable.Resolve(1922795948), StringTable.Resolve(1922777180));
		// Null format gives the exception text alone; null args appends it to format unparsed.
		string formattedParentMessage = (format == null) ? exceptionString : (args == null) ?
			format + StringTable.Resolve(1922777180) + exceptionString :
			string.Format(CultureInfo.InvariantCulture, format, args) + StringTable.Resolve(1922777180) + exceptionString;
		// Null args, so braces in exception text are not parsed again and cannot throw
		// FormatException.
		return FormatMessage(formattedParentMessage, null);
	}
}
