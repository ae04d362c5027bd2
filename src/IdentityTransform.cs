sealed class IdentityTransform :
  CompressionTransform
{
    private readonly FixedValue start;

    private readonly FixedValue end;

    #region Construction

    public IdentityTransform(FixedValue start, FixedValue end)
    {
        this.start = start;

        this.end = end;
    }

    #endregion

    #region Properties

    public int GetPriority => 8;
    #region Methods

    /// <summary>
    /// Returns the input unchanged for every int, including negatives; start and end play no part
    /// here.
    /// </summary>
    public int Normalize(int value)
    {
        var _value = value;

        var result = _value;

        return result;
    }

    #endregion

    #endregion
}
