using System;

/// <summary>
/// A remote call that ended without a usable answer; callers catch this base to give up the job.
/// </summary>
public abstract class AbortException : Exception
{
    protected AbortException()
    {
    }

    protected AbortException(string message)
        : base(message)
    {
    }
}
