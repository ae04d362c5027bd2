/*
 * Abstract base for a named, typed value tied to a RegistrySettingsStore; subclasses implement
 * Value and Refresh, and reach the store and name only through the protected getters.
 */
using System.Windows.Markup;

#pragma warning disable

public abstract class ValueBinding<T> : IDescribedValue<T>
{
    private readonly RegistrySettingsStore store;
    private readonly string name;
    private readonly string description;
    public abstract void Refresh();

    protected ValueBinding(RegistrySettingsStore store, string name, string description = null)
    {
        this.store = store;
        this.name = name;
        // A null description falls back to the name, so Description is non-null whenever the name
        // is.
        this.description = description ?? name;
    }

    protected RegistrySettingsStore GetResolver()
    {
        return store;
    }

    protected string GetName()
    {
        return name;
    }

    public string Description
    {
        get {
            return description;
        }
    }

    public abstract T Value { get; set; }
}
