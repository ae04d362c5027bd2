/*
 * Exposes element lookup to WPF bindings: one-way conversion hands the bound value to
 * ElementResolver.Resolve and returns the result.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    /// <summary>
    /// Element access helper for data bindings
    /// </summary>
    [ValueConversion(typeof(object), typeof(FrameworkElement))]
    public sealed class ElementAccessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ElementResolver.Resolve(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target conversion exists; a two-way binding that writes back gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
