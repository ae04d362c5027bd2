/// <summary>
/// GetMaxCompressedLength is marked Pure, so calling it must not change visible state.
/// </summary>
internal interface IBlockCompressor
{
    System.String Name { get; }
    System.Boolean CanCompressInPlace();
    [System.Diagnostics.Contracts.Pure]
    System.Int32 GetMaxCompressedLength(System.Int32 value);
    System.Int32 Compress(
        System.Byte[] input,
        System.Byte[] output,
        System.Int32 offset,
        System.Int32 count,
        System.Int32 outputOffset);
}
