/// <summary>
/// How a block stores its packed bytes (WriterFactory.CreateWriter). Png and Compressed are the
/// names the PNG and deflate writers use for Interleaved and Modulo3.
/// </summary>
internal enum ConversionFlags
{
    Verbatim,
    Interleaved,
    Modulo3,
    Png = Interleaved,
    Compressed = Modulo3,
}
