// Stand-in for the obfuscator's string table runtime. Its data resource is absent and is not
// decoded, guessed or rebuilt: the hidden strings stay hidden. Each id gives an opaque token
// made from the id alone, so the same id always gives the same distinct, non-empty text.
public static class StringTable
{
	public static string Resolve(int id)
	{
		return "s" + id.ToString("x8");
	}
}
