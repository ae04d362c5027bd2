using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Represents an encapsulated binary stream.
/// </summary>
internal sealed class EmbeddedStream
{
    private readonly Stream stream;
    private readonly long length;
    private readonly string name;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmbeddedStream"/> class.
    /// </summary>
    public EmbeddedStream(Stream stream, long length, string name = null)
    {
        this.stream = stream;
        this.length = length;
        this.name = name;
    }

    /// <summary>
    /// Gets a stream with the binary content.
    /// </summary>
    public Stream GetStream()
    {
        // The same stream instance is returned on every call; this class never disposes it, and
        // the length is stored separately rather than read from the stream.
        return stream;
    }

    /// <summary>
    /// Gets the length of the binary content.
    /// </summary>
    public long GetLength()
    {
        return length;
    }

    /// <summary>
    /// Gets the name of the binary content.
    /// </summary>
    public string GetName()
    {
        return name;
    }
}
