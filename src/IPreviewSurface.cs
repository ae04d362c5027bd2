/// <summary>
/// Holds a settable bitmap preview and lets callers subscribe and unsubscribe a plain EventHandler
/// for preview changes.
/// </summary>
internal interface IPreviewSurface
{
    System.Windows.Media.Imaging.BitmapSource GetPreview();
    void SetPreview(System.Windows.Media.Imaging.BitmapSource preview);
    void AddPreviewChangedHandler(System.EventHandler handler);
    void RemovePreviewChangedHandler(System.EventHandler handler);
}
