using System;

/// <summary>
/// Erweitert ein Feld um die Fähigkeit einen angezeigten Name zu schaffen.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
sealed class LabelAttribute : Attribute
{
    /// <summary>
    /// Display name for the marked field, read through reflection.
    /// </summary>
    private readonly string name;

    public LabelAttribute(string name)
    {
        this.name = name;
    }

    public string Name
    {
        get { return this.name; }
    }
}
