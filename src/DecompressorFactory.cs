using System;

/// <summary>
/// The reading counterpart of CompressorFactory: returns a new IBlockDecompressor whose Name is the
/// codec name stored in a file. An unknown name throws, unless throwIfUnknown is false, in which
/// case it returns null.
/// </summary>
internal sealed class DecompressorFactory
{
    public IBlockDecompressor Create(string name, bool throwIfUnknown)
    {
        IBlockDecompressor[] providers = { new PassThroughDecompressor(), new Lz4Decompressor() };
        foreach (IBlockDecompressor provider in providers)
        {
            if (provider.Name == name)
            {
                return provider;
            }
        }

        if (throwIfUnknown)
        {
            throw new ArgumentOutOfRangeException(nameof(name));
        }

        return null;
    }
}
