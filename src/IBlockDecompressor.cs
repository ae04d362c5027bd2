/// <summary>
/// Decompress has the same parameter list as IBlockCompressor.Compress; DecompressExact returns
/// nothing.
/// </summary>
internal interface IBlockDecompressor
{
    System.String Name { get; }
    System.Boolean CanDecompressInPlace();
    System.Int32 Decompress(
        System.Byte[] input,
        System.Byte[] output,
        System.Int32 offset,
        System.Int32 count,
        System.Int32 outputOffset);
    void DecompressExact(System.Byte[] source, System.Byte[] destination);
}
