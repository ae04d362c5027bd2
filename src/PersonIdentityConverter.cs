using System;
using System.ComponentModel;
using System.Globalization;
using Gallabex.BaseDataTypes;
 
internal sealed class PersonIdentityConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(string))
        {
            return true;
        }
 
        return base.CanConvertFrom(context, sourceType);
    }
 
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value == null)
        {
            return null;
        }
 
        if (value is string text && PersonIdentity.IsValid(text))
        {
            return new PersonIdentity(text);
        }
 
        return base.ConvertFrom(context, culture, value);
    }
 
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            return true;
        }
 
        return base.CanConvertTo(context, destinationType);
    }
 
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            if (value == null)
            {
                return null;
            }
 
            if (value is PersonIdentity identity)
            {
                return identity.ToString();
            }
        }
 
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
