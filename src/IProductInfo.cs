/// <summary>
/// Gives the product name and version, a size that may be null, and an asynchronous, cancellable
/// lookup of the latest version string.
/// </summary>
internal interface IProductInfo
{
    System.Threading.Tasks.Task<System.String> GetLatestVersionAsync(System.Threading.CancellationToken cancellationToken);
    System.String ProductName { get; }
    System.String GetProductVersion();
    System.Nullable<System.Int64> GetProductSize();
}
