/// <summary>
/// A record's id and the place of its content in the stream, for a record written or read.
/// </summary>
internal sealed class TimeSlice
{
    private readonly long contentStart;

    public TimeSlice(FrameInfo header, long end)
        : this(header.Id, (int)(end - header.HeaderEnd), header.HeaderSize, header.HeaderEnd)
    {
    }

    public TimeSlice(short id, int length, int headerSize, long contentStart)
    {
        Index = id;
        Length = length;
        this.contentStart = contentStart;
    }

    public short Index { get; }

    /// <summary>
    /// The content length, without the header.
    /// </summary>
    public int Length { get; }

    public long GetEnd()
    {
        return contentStart + Length;
    }
}
