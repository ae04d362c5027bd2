// Stand-in for the obfuscator's second string lookup. The hidden strings stay hidden: each id
// gives the same opaque token as StringTable.Resolve.
public static class eh
{
	public static string bec(int id)
	{
		return StringTable.Resolve(id);
	}
}
