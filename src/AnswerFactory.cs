using System;

sealed class AnswerFactory : IResolverSource
{
    /// <summary>
    /// Returns a new instance for each known key. A null or unknown key throws, unless
    /// throwIfUnknown is false, in which case it returns null.
    /// </summary>
    public IDataCodec ResolveFont(string name, bool throwIfUnknown = true)
    {
        if (name != null)
        {
            if (name == StringTable.Resolve(1922791285))
            {
                return new ChoiceAnswer();
            }

            if (name == StringTable.Resolve(1922791274))
            {
                return new ByteSequenceMatcher();
            }

            if (name == StringTable.Resolve(1922791264))
            {
                return new BinaryPatternSearch();
            }

            if (name == StringTable.Resolve(1922791252))
            {
                return new DeflateCodec();
            }
        }

        if (throwIfUnknown)
        {
            throw new ArgumentOutOfRangeException(StringTable.Resolve(1922791238));
        }

        return null;
    }
}
