namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// TesteeIdHash is 0: search keys keep the default kind as plain text and hash every other
    /// kind, and a testee id hash is already a hash.
    /// </summary>
    public enum PersonIdentityKind
    {
        TesteeIdHash,
        LocalFileName,
        LocalPID,
        EMail,
        GlobalPID
    }
}
