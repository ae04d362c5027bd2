using System;

/// <summary>
/// Guards a value with a lock.
/// </summary>
/// <typeparam name="T0">The type of the guarded value.</typeparam>
internal sealed class LockedValue<T0>
{
	private readonly T0 value;
	private readonly object syncRoot = new object();

	/// <summary>
	/// Initializes a new instance of the <see cref="LockedValue&lt;T0&gt;"/> class.
	/// </summary>
	/// <param name="value">The guarded value.</param>
	public LockedValue(T0 value) => this.value = value;

	/// <summary>
	/// Locks.
	/// </summary>
	/// <param name="action">The action.</param>
	public void ExecuteLocked(Action<T0> action)
	{
		// The value is touched only under the lock here. The action must not keep the value to use
		// after it returns.
		lock (this.syncRoot)
		{
			action(this.value);
		}
	}

	/// <summary>
	/// Locks.
	/// </summary>
	/// <typeparam name="TResult">The type of the result.</typeparam>
	/// <param name="func">The function.</param>
	public TResult ExecuteLocked<TResult>(Func<T0, TResult> func)
	{
		// The lock is released before the result reaches the caller, so any later use of data
		// inside the value is unguarded.
		lock (this.syncRoot)
		{
			return func(this.value);
		}
	}
}
