/*
 * A binding converter that scales numbers: Convert multiplies by a factor and ConvertBack divides
 * by it, so a two-way binding round-trips. The factor comes from the converter parameter, or else
 * from the stored factor.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Views
{
    public sealed class FactorConverter : IValueConverter
    {
        /// <summary>
        /// The default of 1 leaves values unchanged unless SetFactor or a parameter supplies
        /// another.
        /// </summary>
        decimal factor = 1;

        public decimal
        GetFactor()
        {
            return this.factor;
        }

        public void
        SetFactor(decimal value)
        {
            this.factor = value;
        }

        public object
        Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // Example: value 4 with parameter "2.5" gives 10, which is then changed to targetType.
            // Parsing uses the invariant culture, so decimals need a dot.
            return System.Convert.ChangeType(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) *
                GetParameterFactor(parameter), targetType, CultureInfo.InvariantCulture);
        }

        public object
        ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // A factor of zero makes this decimal division throw DivideByZeroException.
            return System.Convert.ChangeType(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) /
                GetParameterFactor(parameter), targetType, CultureInfo.InvariantCulture);
        }

        private decimal
        GetParameterFactor(object parameter)
        {
            try
            {
                return parameter != null ? System.Convert.ToDecimal(parameter, CultureInfo.InvariantCulture) : GetFactor();
            }
            catch
            {
                // A parameter that cannot become a decimal falls back to the stored factor instead
                // of failing the binding.
                return GetFactor();
            }
        }
    }
}
