using System;

/// <summary>
/// Attaches a value to a field
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
internal sealed class MetadataAttribute : Attribute
{
    public static readonly int DefaultCapacity = 100;

    private readonly object _value;

    /// <summary>
    /// Only fields may carry it, and the value is returned exactly as stored.
    /// </summary>
    public MetadataAttribute(object value)
    {
        _value = value;
    }

    public object Value => _value;
}
