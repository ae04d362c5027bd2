/// <summary>
/// GetMainPageIndexOrNull gives the index of the report's main page, or null when it has none.
/// </summary>
public interface IPageDocument : System.Collections.Generic.IEnumerable<IPageSource>, System.Collections.IEnumerable
{
    System.String Title { get; }
    System.String GetTitleText();
    System.Int32 PageCount { get; }
    System.Nullable<System.Int32> GetMainPageIndexOrNull();
    IPageSource this[System.Int32 index] { get; }
    void WriteTo(System.IO.Stream stream);
}
