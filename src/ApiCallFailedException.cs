/// <summary>
/// The call did not reach the server or its answer could not be read.
/// </summary>
public sealed class ApiCallFailedException : AbortException
{
    public ApiCallFailedException()
    {
    }

    public ApiCallFailedException(string baseAddress)
        : base(baseAddress)
    {
    }
}
