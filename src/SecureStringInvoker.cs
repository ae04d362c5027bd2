using System.Security;

/// <summary>
/// Holds a file password for the hidden code that locks XdfRepository's trace file.
/// </summary>
internal static class SecureStringInvoker
{
    /// <summary>
    /// Returns a read-only copy of the password, so the caller may dispose its own.
    /// </summary>
    public static object InvokeWithSecureString(SecureString password)
    {
        var copy = password.Copy();
        copy.MakeReadOnly();
        return copy;
    }
}
