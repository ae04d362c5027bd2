/*
 * Appends text entries to a work stream, separated by line breaks; the lock object is derived from
 * the file password at construction. Flush closes the work stream and reopens the trace file by
 * name for exclusive read-write access, positioned at its end.
 */
using System;
using System.IO;
using System.Security;



internal sealed class XdfRepository : IDocumentWriter, IDisposable
{
  private FileStream _TraceStream;

  private readonly object _Lock;
  private IDisposable _AutoClose;


  private Stream _WorkStream;

  private string _LineBreak = string.Empty;



  public XdfRepository(
    FileStream TraceStream,
    SecureString FilePassword)
  {
    _TraceStream = TraceStream;
    _Lock = SecureStringInvoker.InvokeWithSecureString(FilePassword);

    EnsureWorkStream();
  }

  public void Dispose()
  {
    object[] LockArguments = new object[] { this };
    ResourceLoader.GetSharedStore().Execute(ResourceLoader.GetManifestStream(), "7*V6mR[]\\4", LockArguments);
  }


  private void EnsureWorkStream()
  {
    object[] LockArguments = new object[] { this };
    ResourceLoader.GetSharedStore().Execute(ResourceLoader.GetManifestStream(), "$0[nMR[]\\4", LockArguments);
  }



  /// <summary>
  /// The separator goes before every entry but the first, so none follows the last entry. The
  /// writer leaves _WorkStream open when disposed.
  /// </summary>
  public void WriteTo(string Text)
  {
    EnsureWorkStream();

    using (var Writer = new StreamWriter(_WorkStream, PathHelper.Utf8NoBom, 1, true))
    {
      Writer.Write(_LineBreak);
      Writer.Write(Text);
    }

    _LineBreak = Environment.NewLine;
  }



  public void Flush()
  {
    // Without a work stream Flush does nothing.
    if (_WorkStream != null)
    {
      var FileName = _TraceStream.Name;

      _WorkStream.Dispose();
      _AutoClose.Dispose();

      _WorkStream = null;
      _TraceStream = null;

      _TraceStream = File.Open(FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
      _TraceStream.Seek(0, SeekOrigin.End);
    }
  }
}
