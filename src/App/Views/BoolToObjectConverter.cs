using System;
using System.Windows.Data;

namespace App.Views
{
    /// <summary>
    /// Converts true to <see cref="TrueValue"/>, false to <see cref="FalseValue"/> and null to the null value.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(object))]
    public sealed class BoolToObjectConverter : IValueConverter
    {
        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        public object GetNullValue() => nullValue;

        public void SetNullValue(object value) => nullValue = value;

        object nullValue;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // Returns null unless SetNullValue was called.
                return GetNullValue();
            }

            // Any non-null value that is not a bool throws InvalidCastException here.
            if ((bool)value)
            {
                return TrueValue;
            }

            return FalseValue;
        }

        /// <summary>
        /// TrueValue is tested first, so when both values are equal the result is always true; a
        /// value matching neither gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (object.Equals(value, TrueValue))
            {
                return true;
            }
            else if (object.Equals(value, FalseValue))
            {
                return false;
            }

            return null;
        }
    }
}
