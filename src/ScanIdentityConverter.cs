/*
 * Converts between ScanIdentity and string for the component-model type conversion system. Strings
 * are parsed with ScanIdentity.TryParse, and identities are written out with ToString using a
 * format string from the string table. Any other source or target type is handed to the base
 * TypeConverter.
 */
using Gallabex.BaseDataTypes;
using System;
using System.ComponentModel;

internal sealed class ScanIdentityConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        Type type = sourceType;
        if (type == typeof(string))
        {
            return true;
        }
        return base.CanConvertFrom(context, sourceType);
    }
    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
        // A null input converts to null rather than failing.
        if (value == null)
        {
            return null;
        }
        if (value is string)
        {
            ScanIdentity scanIdentity;
            // A string that does not parse falls through to the base class, which raises
            // NotSupportedException for strings.
            if (ScanIdentity.TryParse((string)value, out scanIdentity))
            {
                return scanIdentity;
            }
        }
        return base.ConvertFrom(context, culture, value);
    }
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        Type type = destinationType;
        if (type == typeof(string))
        {
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            // A null value becomes a null string when the target type is string.
            if (value == null)
            {
                return null;
            }
            if (value is ScanIdentity)
            {
                // The format string is looked up at call time, and the output is expected to be
                // accepted by TryParse in ConvertFrom.
                return ((ScanIdentity)value).ToString(StringTable.Resolve(1922795172));
            }
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
