/// <summary>
/// The server failed the call (400 or 5xx).
/// </summary>
public sealed class ServerException : AbortException
{
    public ServerException(string reason)
        : base(reason)
    {
    }
}
