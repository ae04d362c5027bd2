/// <summary>
/// Names its BlockKind and writes or reads its body with binary streams; reading also receives a
/// version number.
/// </summary>
internal interface ISerializableScan
{
    BlockKind GetBlockKind();
    void WriteBody(FixedValue[] values, System.IO.BinaryWriter writer);
    void ReadBody(System.IO.BinaryReader reader, System.Int32 version, FixedValue[] values);
}
