/// <summary>
/// Wraps a value so every read and write of Value happens under a lock on a private object created
/// by the constructor.
/// </summary>
internal struct LockedValue2<T0>
{
	private readonly object syncRoot;
	private T0 value;

	public LockedValue2(T0 a)
	{
		this.syncRoot = new object();
		this.value = a;
	}

	public T0 Value
	{
	  get
	  {
		lock (this.syncRoot)
		{
			return this.value;
		}
	  }
	  set
	  {
		lock (this.syncRoot)
		{
			this.value = value;
		}
	  }
	}
}
