sealed class PairedStage : CompressionTransform
{
    private readonly FixedValue _first;
    private readonly FixedValue _second;

    public PairedStage(FixedValue first, FixedValue second)
    {
        _first = first;
        _second = second;
    }

    public int GetBlockSize()
    {
        return 12;
    }

    /// <summary>
    /// Integer division rounds down: 5 gives 8, and 4 gives 6.
    /// </summary>
    public int ComputeNextValue(int value)
    {
        return (value * 3 + 1) / 2;
    }
}
