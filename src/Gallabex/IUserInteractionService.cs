using System;
using System.Threading.Tasks;

namespace Gallabex
{
    /// <summary>
    /// Dialogs, messages and busy indication that view models ask of the user interface.
    /// </summary>
    public interface IUserInteractionService
    {
        /// <summary>
        /// Returns the chosen path, or null when the user cancels.
        /// </summary>
        string SelectFileToOpen(string title, string initialDirectory, string filter);

        /// <summary>
        /// Returns the chosen path, or null when the user cancels.
        /// </summary>
        string SelectFileToSave(string title, string fileName, string initialDirectory, string filter);

        void ShowErrorMessage(string message, string title = null);

        void ShowMessage(string message, string title, bool isWarning);

        /// <summary>
        /// Shows the wait cursor until the returned object is disposed.
        /// </summary>
        IDisposable PushWaitCursor();

        /// <summary>
        /// Runs the action on a worker thread and returns when it is done, showing a busy window
        /// meanwhile. An exception from the action is rethrown to the caller.
        /// </summary>
        void DoLongBackgroundAction(Action action, string message, bool canCancel);

        /// <summary>
        /// Runs the action on the calling thread and returns when its task is done, showing a busy
        /// window meanwhile. An exception from the task is rethrown to the caller.
        /// </summary>
        void DoLongUIAction(Func<Task> action, string message, bool canCancel);

        /// <summary>
        /// Prints the document, the page range and the current page offered to the user as the two
        /// flags say.
        /// </summary>
        void PrintReport(IPageDocument document, bool userPageRangeEnabled, bool currentPageEnabled, int currentPage);
    }
}
