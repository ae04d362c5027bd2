/// <summary>
/// Printable page that reports its PdfSharp page size and orientation and holds a settable bitmap
/// preview.
/// </summary>
public interface IPageSource : IPrintable
{
    PdfSharp.PageSize GetPageSize();
    PdfSharp.PageOrientation GetPageOrientation();
    System.Windows.Media.Imaging.BitmapSource GetPagePreview();
    void SetPagePreview(System.Windows.Media.Imaging.BitmapSource preview);
}
