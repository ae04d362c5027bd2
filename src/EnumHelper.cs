/*
 * Turns enum values and static fields into display text and reads localized strings from resource
 * classes, using reflection. Enum lookups first follow MetadataAttribute redirects to another
 * value. They then prefer a non-empty LabelAttribute name, then a ResourceAttribute text, and
 * otherwise fall back to the value's own name. Resource texts come through the static
 * ResourceManager and Culture properties of the attribute's resource type, and the caller's
 * culture takes precedence over that Culture. EnterCulture swaps the current thread's UI culture
 * until the returned object is disposed.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using System.Threading;

internal static class EnumHelper
{
    #region enum display name helper

    /// <summary>
    /// Differs from the extension overload below in two ways. It reads ResourceAttribute only from
    /// type, and it takes each metadata.Value directly as the next value, so that value must itself
    /// be an enum for the next cast to succeed.
    /// </summary>
    public static string GetEnumDisplayName(Type type, Object value, CultureInfo culture)
    {
        Object current = value;
        int depth = 0;
        while (true)
        {
            MetadataAttribute metadata = ReflectionHelpers.GetEnumAttribute<MetadataAttribute>((Enum)current);
            if (metadata == null) break;
            current = metadata.Value;

            // Guards against redirect cycles: once a chain reaches DefaultCapacity + 1 redirects,
            // the original value is used instead of wherever the chain got to.
            if (depth++ >= MetadataAttribute.DefaultCapacity)
            {
                current = value;
                break;
            }
        }

        string name = current.ToString();

        LabelAttribute label = ReflectionHelpers.GetEnumAttribute<LabelAttribute>((Enum)current);
        string result;
        // A LabelAttribute with an empty name still wins over any resource text, and the plain
        // value name is used in that case.
        if (label != null)
        {
            if (!string.IsNullOrEmpty(label.Name))
            {
                result = label.Name;
            }
            else
            {
                result = name;
            }
        }
        else
        {
            ResourceAttribute attribute = CustomAttributeExtensions.GetCustomAttribute<ResourceAttribute>((MemberInfo)type);
            if (attribute != null)
            {
                result = GetResourceText(name, attribute, culture);
            }
            else
            {
                result = name;
            }
        }

        return result;
    }

    /// <summary>
    /// Extension form. Its ResourceAttribute is looked up first on the value's own field and then
    /// on its enum type.
    /// </summary>
    public static string GetEnumDisplayName(this Enum value, CultureInfo culture)
    {
        Enum current = value;
        int depth = 0;
        while (true)
        {
            MetadataAttribute metadata = ReflectionHelpers.GetEnumAttribute<MetadataAttribute>(current);
            if (metadata == null) break;
            // Each redirect target is converted to the original value's enum type before the next
            // lookup.
            current = (Enum)Enum.ToObject(value.GetType(), metadata.Value);
            if (depth++ >= MetadataAttribute.DefaultCapacity)
            {
                current = value;
                break;
            }
        }

        string name = current.ToString();

        LabelAttribute label = ReflectionHelpers.GetEnumAttribute<LabelAttribute>(current);
        // Get the name of the enum value.
        string result;
        if (label != null)
        {
            // A name is set
            if (!string.IsNullOrEmpty(label.Name))
            {
                result = label.Name;
            }
            else
            {
                result = name;
            }
        }
        else
        {
            // No name is defined, but perhaps the enum is localized
            ResourceAttribute attribute = ReflectionHelpers.GetEnumAttribute<ResourceAttribute>(current) ?? CustomAttributeExtensions.GetCustomAttribute<ResourceAttribute>((MemberInfo)current.GetType());
            if (attribute != null)
            {
                result = GetResourceText(name, attribute, culture);
            }
            else
            {
                result = name;
            }
        }
        return result;
    }

    public static string GetEnumResourceText(this Enum value, ResourceManager resMan, string resType, CultureInfo culture)
    {
        // The key is resType, or the enum's type name when resType is null, followed by the value
        // name. For a value Red of an enum Color with a null resType, the key is ColorRed.
        string resKey = (resType ?? value.GetType().Name) + value.ToString();
        string resDef = resMan.GetString(resKey, culture);

        return resDef;
    }

    public static string GetFieldDisplayName(Type type, object value, CultureInfo culture)
    {
        FieldInfo fi = ReflectionHelpers.FindStaticFieldByValue(type, value);
        // A null field from the lookup throws ArgumentOutOfRangeException. With no
        // ResourceAttribute on the field or the type, the field's name itself is returned.
        if (fi == null)
        {
            throw new ArgumentOutOfRangeException("value");
        }

        // The attribute may be on the field or on the declaring type
        ResourceAttribute attr = CustomAttributeExtensions.GetCustomAttribute<ResourceAttribute>((MemberInfo)fi)
                                 ?? CustomAttributeExtensions.GetCustomAttribute<ResourceAttribute>((MemberInfo)type);
        if (attr == null)
        {
            return fi.Name;
        }

        return GetResourceText(fi.Name, attr, culture);
    }

    public static string GetFieldDisplayName(Type type, string name, CultureInfo culture)
    {
        // Same flow as the value overload, except the field is looked up by name.
        FieldInfo fi = ReflectionHelpers.FindStaticFieldByName(type, name);
        if (fi == null)
        {
            throw new ArgumentOutOfRangeException("name");
        }

        // The attribute may be on the field or on the declaring type
        var attr = CustomAttributeExtensions.GetCustomAttribute<ResourceAttribute>((MemberInfo)fi)
                   ?? CustomAttributeExtensions.GetCustomAttribute<ResourceAttribute>((MemberInfo)type);
        if (attr == null)
        {
            return fi.Name;
        }

        return GetResourceText(fi.Name, attr, culture);
    }

    private static string GetResourceText(string key, ResourceAttribute attr, CultureInfo culture)
    {
        string resKey = BuildResourceKey(key, attr);

        ResourceManager resMan;
        CultureInfo defCulture;
        ExtractResourceInfo(attr.GetResourceType(), out resMan, out defCulture);

        // The given culture wins. Otherwise the resource class's Culture is used, and if that is
        // null, ResourceManager falls back to the current UI culture.
        return resMan.GetString(resKey, culture ?? defCulture);
    }

    private static string BuildResourceKey(string key, ResourceAttribute attr)
    {
        // DescriptionKey is a composite format with the key as argument {0}, so {0}Description
        // with key Red gives RedDescription. Otherwise NameKey is a prefix, so Name with Red gives
        // NameRed. Without either, the key is used as is.
        if (attr.DescriptionKey != null)
        {
            var format = attr.DescriptionKey;
            var args = key;
            return string.Format(format, args);
        }

        if (attr.NameKey != null)
        {
            return attr.NameKey + key;
        }

        return key;
    }

    private static void ExtractResourceInfo(Type resType, out ResourceManager resMan, out CultureInfo resCulture)
    {
        // Reads the static ResourceManager and Culture properties that .resx-generated resource
        // classes expose, public or not. A missing property throws ArgumentOutOfRangeException.
        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
        PropertyInfo resManProp = resType.GetProperty("ResourceManager", flags);
        if (resManProp == null)
        {
            throw new ArgumentOutOfRangeException("resManProp");
        }

        resMan = (ResourceManager)resManProp.GetValue(null);

        PropertyInfo resCultureProps = resType.GetProperty("Culture", flags);
        if (resCultureProps == null)
        {
            throw new ArgumentOutOfRangeException("resCultureProps");
        }
        resCulture = (CultureInfo)resCultureProps.GetValue(null);
    }

    #endregion enum display name helper

    #region resource text helper

    /// <summary>
    /// Get the localized text for a resource property via a lambda expression.
    /// </summary>
    /// <param name="memberExpression"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public static string GetMemberDisplayName(Expression<Func<string>> memberExpression, CultureInfo culture)
    {
        // The lambda body must be a plain member access such as () => SomeResources.Title, or this
        // cast throws InvalidCastException. The member's name is the resource key, and its
        // reflected type supplies the ResourceManager.
        var member = (MemberExpression)memberExpression.Body;
        var type = member.Member.ReflectedType;

        var key = member.Member.Name;
        ResourceManager resourceManager;
        CultureInfo defCulture;
        ExtractResourceInfo(type, out resourceManager, out defCulture);

        var ctxt = resourceManager.GetString(key, culture ?? defCulture);

        return ctxt;
    }
    #endregion resource text helper

    #region temporary culture helper

    /// <summary>
    /// Returns an IDisposable which must be disposed when done with the culture.
    /// <code>
    /// using(EnumHelper.EnterCulture(myCustomCulture)) {
    ///   // show a ui, etc
    /// }
    /// </code>
    /// </summary>
    /// <param name="culture"></param>
    /// <returns></returns>
    public static IDisposable EnterCulture(CultureInfo culture)
    {
        // Only the UI culture is swapped. The scope must be disposed on the thread that created
        // it, because Dispose restores the culture onto whichever thread calls it.
        IDisposable scope = new CultureScope(culture);
        return scope;
    }

    private sealed class CultureScope : IDisposable
    {
        private readonly CultureInfo initial;

        public CultureScope(CultureInfo culture)
        {
            // The previous UI culture is captured before switching, so nested scopes unwind
            // correctly when disposed in reverse order.
            initial = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        public void Dispose()
        {
            Thread thread = Thread.CurrentThread;
            thread.CurrentUICulture = initial;
        }
    }

    #endregion temporary culture helper
}
