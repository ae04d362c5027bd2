/// <summary>
/// Base class for a lazily loaded value.
/// </summary>
/// <typeparam name="T0">The type of the value.</typeparam>
public abstract class LazyValue<T0> : ExerciseBase
{
    protected T0 cachedValue;

    protected LazyValue(string title) : base(title)
    {
    }

    protected abstract T0 CreateValue();

    /// <summary>
    /// Gets the ref value. If value is not loaded, loads it.
    /// </summary>
    public T0 Value
    {
        get
        {
            Load();
            return cachedValue;
        }
    }
    /// <summary>
    /// Loads this instance.
    /// </summary>
    public override void Load()
    {
        // Value calls Load on every read; CreateValue runs only while stale is set, and
        // clearing it makes later reads return cachedValue.
        if (stale)
        {
            cachedValue = CreateValue();
            stale = false;
        }
    }
}
