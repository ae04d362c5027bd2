/// <summary>
/// ComputeChecksum has the same parameter list as IDataCodec.ProcessBlock; VerifyChecksum returns
/// nothing.
/// </summary>
internal interface IChecksumProvider
{
    System.String Name { get; }
    System.Boolean IsSupported();
    System.Int32 ComputeChecksum(
        System.Byte[] input,
        System.Byte[] output,
        System.Int32 offset,
        System.Int32 count,
        System.Int32 outputOffset);
    void VerifyChecksum(System.Byte[] data, System.Byte[] expected);
}
