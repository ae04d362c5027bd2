/// <summary>
/// Disposable byte container addressed by integer index; reads return through an out parameter and
/// writes take the byte by ref.
/// </summary>
internal interface IByteCodec : System.IDisposable
{
    System.Int32 GetCount();
    void TryReadByte(System.Int32 index, out System.Byte value);
    void WriteByte(System.Int32 index, ref System.Byte value);
    void Flush();
    IByteCodec Clone();
}
