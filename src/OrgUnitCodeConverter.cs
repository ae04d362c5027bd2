using System;
using System.ComponentModel;
using Gallabex.BaseDataTypes;

/// <summary>
/// Converts between OrgUnitCode and its string form.
/// </summary>
internal sealed class OrgUnitCodeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(string)) return true;
        return base.CanConvertFrom(context, sourceType);
    }
    /// <summary>
    /// Null gives null, and strings that pass IsValid become an OrgUnitCode. Every other value,
    /// including an invalid string, goes to the base converter, which throws NotSupportedException.
    /// </summary>
    public override Object? ConvertFrom(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, Object? value)
    {
        if (value == null) return null;
        string? s = value as string;
        if (OrgUnitCode.IsValid(s))
        {
          return new OrgUnitCode(s);
        }
        return base.ConvertFrom(context, culture, value);
    }
    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
    {
        if (destinationType == typeof(string)) return true;
        return base.CanConvertTo(context, destinationType);
    }
    /// <summary>
    /// Any value that is not an OrgUnitCode, including null, converts to a null string instead of
    /// throwing.
    /// </summary>
    public override Object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, Object? value, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            OrgUnitCode? code = value as OrgUnitCode;
            if (code != null) return code.ToString();
            return null;
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

}
