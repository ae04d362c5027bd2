/// <summary>
/// Both values are stored exactly as given, including null.
/// </summary>
public sealed class Pair<TFirst, TSecond>
{
    private readonly TFirst first;
    private readonly TSecond second;

    public Pair(TFirst first, TSecond second)
    {
        this.first = first;
        this.second = second;
    }

    public TFirst GetFirst()
    {
        return first;
    }

    public TSecond GetSecond()
    {
        return second;
    }
}
