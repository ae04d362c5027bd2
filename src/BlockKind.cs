/// <summary>
/// A codec number plus 100 times a ConversionFlags value (WriterFactory.Pack). Legacy, assumed for
/// headers that have no block-kind field, is codec 16 stored Interleaved.
/// </summary>
internal enum BlockKind
{
    Legacy = 16 + 100 * (int)ConversionFlags.Interleaved,
}
