/// <summary>
/// A record header as it is written: the Int16 id at Start, then the Int32 length at Start + 2.
/// A null Length is patched in once the content is written.
/// </summary>
internal sealed class FrameInfo
{
    public FrameInfo(short id, long start, int headerSize = 6, int? length = null)
    {
        Id = id;
        Start = start;
        HeaderSize = headerSize;
        Length = length;
    }

    public short Id { get; }

    public long Start { get; }

    public int HeaderSize { get; }

    public int? Length { get; }

    /// <summary>
    /// Where the content begins.
    /// </summary>
    public long HeaderEnd => Start + HeaderSize;
}
