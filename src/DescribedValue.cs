/// <summary>
/// Holds a value and an optional description, both set only in the constructor; the description is
/// null when omitted.
/// </summary>
public sealed class DescribedValue<T> : IDescribedValue<T>
{
	private readonly T value;
	private readonly string description;

	public DescribedValue(T value, string description = null)
	{
		this.value = value;
		this.description = description;
	}

	public T Value
	{
		get { return value; }
		set { }
	}

	public string Description
	{
		get { return description; }
	}
}
