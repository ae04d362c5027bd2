/*
 * Multiplies the first two bound values as doubles and converts the product to the binding's
 * target type; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    /// <summary>
    /// Multiplies the first two bound values.
    /// </summary>
    internal sealed class ProductConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any binding has not produced a value yet, the result is zero in the target type.
            if (values.Contains(DependencyProperty.UnsetValue))
                return System.Convert.ChangeType(0, targetType);

            double first = System.Convert.ToDouble(values[0]);
            // Values 2 and 3.5 give 7.0, which ChangeType turns into 7 when the target is int.
            return System.Convert.ChangeType(System.Convert.ToDouble(values[1]) * first, targetType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
