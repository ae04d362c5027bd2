/// <summary>
/// The server refused the signed-in user (401, or 403 other than the server failure in
/// ApiClientBase.IsUnauthorized).
/// </summary>
public sealed class ExpiredSessionException : AbortException
{
    public ExpiredSessionException(string reason)
        : base(reason)
    {
    }
}
