using Gallabex.BaseDataTypes;

static class DiscomfortAreaExtensions
{
    public static DiscomfortArea GetPairedArea(this DiscomfortArea region)
    {
        DiscomfortArea mirror;
        // Odd values pair with the next, even with the previous: 1↔2, 3↔4.
        if (((int)region) % 2 != 0)
        {
            mirror = region + 1;
        }
        else
        {
            mirror = region - 1;
        }
        return mirror;
    }
}
