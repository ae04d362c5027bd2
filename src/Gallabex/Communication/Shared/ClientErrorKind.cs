namespace Gallabex.Communication.Shared
{
    /// <summary>
    /// The kind of a client error report. No caller names a member.
    /// </summary>
    public enum ClientErrorKind
    {
    }
}
