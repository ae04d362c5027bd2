/// <summary>
/// One leg's shank point, its knee-to-shank fit and whether that fit may be averaged.
/// </summary>
internal struct Triad<A, B, C>
{
    public readonly A Shank;
    public readonly B KneeToShank;
    public readonly C IsGood;

    public Triad(A shank, B kneeToShank, C isGood)
    {
        Shank = shank;
        KneeToShank = kneeToShank;
        IsGood = isGood;
    }
}
