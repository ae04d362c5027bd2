namespace Gallabex.Utilities.Wpf
{
    /// <summary>
    /// Picks the owner of a window opened by IShowWindowService: Mdi the active window of the
    /// application, MainWindow the application's main window, any other value none.
    /// </summary>
    public enum ModalResult
    {
        Mdi,
        MainWindow,
        Cancel
    }
}
