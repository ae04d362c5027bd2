using Xunit;

public class HiddenStringsTests
{
	[Fact]
	public void ResolveGivesTheSameOpaqueTokenForTheSameIdAndAnotherForAnotherId()
	{
		Assert.Equal(StringTable.Resolve(1922791252), StringTable.Resolve(1922791252));
		Assert.NotEqual(StringTable.Resolve(1922791252), StringTable.Resolve(1922791253));
		Assert.NotEqual(StringTable.Resolve(-1), StringTable.Resolve(1));
		Assert.Equal(StringTable.Resolve(-1443728608), eh.bec(-1443728608));
	}
}
