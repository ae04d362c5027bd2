/// <summary>
/// Maps a font name plus a Boolean flag to an IDataCodec.
/// </summary>
internal interface IResolverSource
{
    IDataCodec ResolveFont(System.String name, System.Boolean flag);
}
