using System;

/// <summary>
/// The reading counterpart of AnswerFactory: returns a new IChecksumProvider whose Name is the
/// codec name stored in a file. An unknown name throws, unless throwIfUnknown is false, in which
/// case it returns null.
/// </summary>
internal sealed class ExpressionFactory
{
    public IChecksumProvider Create(string name, bool throwIfUnknown)
    {
        IChecksumProvider[] providers = { new PassThroughChecksumProvider(), new BinaryPatternSearch2() };
        foreach (IChecksumProvider provider in providers)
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
