/// <summary>
/// Marks a class or enum, at most once, with layout settings held in Layout.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Enum, AllowMultiple = false)]
internal sealed class PageLayoutAttribute : System.Attribute
{
	public LayoutSettings Layout { get; set; }
}
