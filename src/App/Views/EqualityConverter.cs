using System;
using System.Windows.Data;

namespace App.Views
{
    /// <summary>
    /// Converter that checks a value for equality with the converter parameter.
    /// </summary>
    internal sealed class EqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The comparison is type-sensitive, so a parameter given as plain XAML text never
            // equals an enum value.
            return object.Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
