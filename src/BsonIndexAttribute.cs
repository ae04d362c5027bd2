using System;

/// <summary>
/// Marks a stored property as indexed. LiteDB 5 has no such attribute; the stores call EnsureIndex
/// for every marked property themselves, so this one only documents it.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
internal sealed class BsonIndexAttribute : Attribute
{
}
