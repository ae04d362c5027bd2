using System;
using System.Linq;
using System.Reflection;

internal static class ReflectionHelpers
{
    /// <summary>
    /// The attribute on the enum member that holds the value; null when the value names no member.
    /// </summary>
    public static T GetEnumAttribute<T>(Enum value) where T : Attribute
    {
        FieldInfo field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
        return field == null ? null : field.GetCustomAttribute<T>();
    }

    public static FieldInfo FindStaticFieldByValue(Type type, object value)
    {
        return type.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => Equals(f.GetValue(null), value));
    }

    public static FieldInfo FindStaticFieldByName(Type type, string name)
    {
        return type.GetField(name, BindingFlags.Public | BindingFlags.Static);
    }

    public static bool IsReferenceOrNullableType(Type type)
    {
        return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
    }
}
