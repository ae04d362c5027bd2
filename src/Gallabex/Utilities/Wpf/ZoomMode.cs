namespace Gallabex.Utilities.Wpf
{
    /// <summary>
    /// How an image is scaled in the zoom viewer: its own size, fitted to the width, the height or
    /// the whole view, or a scale the user chose.
    /// </summary>
    public enum ZoomMode
    {
        OneToOne,
        FitWidth,
        FitHeight,
        FitFull,
        Custom,
    }
}
