/// <summary>
/// Disposable writer that writes to a file path given as a string and can be flushed.
/// </summary>
public interface IDocumentWriter : System.IDisposable
{
    void WriteTo(System.String path);
    void Flush();
}
