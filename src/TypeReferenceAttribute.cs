/*
 * Attaches at most one Type to a class, stored at construction and returned unchanged by
 * GetReferencedType; subclasses don't inherit it.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class TypeReferenceAttribute : Attribute
{
    private readonly Type settingsType;

    public TypeReferenceAttribute(Type settingsType)
    {
        this.settingsType =  settingsType;
    }

    public Type GetReferencedType()
    {
        return settingsType;
    }
}
