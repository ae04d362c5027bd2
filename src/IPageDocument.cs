/// <summary>
/// PageCount is a plain int, while GetPageCountOrNull may return null.
/// </summary>
public interface IPageDocument : System.Collections.Generic.IEnumerable<IPageSource>, System.Collections.IEnumerable
{
    System.String Title { get; }
    System.String GetTitleText();
    System.Int32 PageCount { get; }
    System.Nullable<System.Int32> GetPageCountOrNull();
    IPageSource this[System.Int32 index] { get; }
    void WriteTo(System.IO.Stream stream);
}
