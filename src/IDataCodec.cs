/// <summary>
/// TransformValue is marked Pure, so calling it must not change visible state.
/// </summary>
internal interface IDataCodec
{
    System.String Name { get; }
    System.Boolean IsValid();
    [System.Diagnostics.Contracts.Pure]
    System.Int32 TransformValue(System.Int32 value);
    System.Int32 ProcessBlock(
        System.Byte[] input,
        System.Byte[] output,
        System.Int32 offset,
        System.Int32 count,
        System.Int32 outputOffset);
}
