using System.ComponentModel;
using System.Threading;

namespace Gallabex.Utilities.Wpf
{
    /// <summary>
    /// An application crash: the exception object, and Cancel to stop the default crash handling.
    /// </summary>
    public sealed class ThreadCancelEventArgs : CancelEventArgs
    {
        public ThreadCancelEventArgs(object exceptionObject, Thread thread)
        {
            ExceptionObject = exceptionObject;
        }

        /// <summary>
        /// Usually an Exception, but any object can be thrown from other languages.
        /// </summary>
        public object ExceptionObject { get; }
    }
}
