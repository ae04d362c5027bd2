/// <summary>
/// Maps a codec name plus a Boolean flag to an IBlockCompressor.
/// </summary>
internal interface ICompressorFactory
{
    IBlockCompressor Create(System.String name, System.Boolean flag);
}
