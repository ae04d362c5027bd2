/*
 * Creates a new block compressor for a codec name by exact, case-sensitive comparison against four
 * resolved names, so every call returns a separate instance.
 */
using System;

sealed class CompressorFactory : ICompressorFactory
{
    public IBlockCompressor Create(string name, bool throwIfUnknown = true)
    {
        if (name != null)
        {
            if (name == StringTable.Resolve(1922791285))
            {
                return new PassThroughCompressor();
            }

            if (name == StringTable.Resolve(1922791274))
            {
                return new Lz4Compressor();
            }

            if (name == StringTable.Resolve(1922791264))
            {
                return new Lz4HcCompressor();
            }

            if (name == StringTable.Resolve(1922791252))
            {
                return new DeflateCodec();
            }
        }

        // A null or unmatched name reaches this point, and when throwIfUnknown is false the caller
        // gets null instead of an exception.
        if (throwIfUnknown)
        {
            throw new ArgumentOutOfRangeException(StringTable.Resolve(1922791238));
        }

        return null;
    }
}
