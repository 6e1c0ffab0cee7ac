/*
 * Value converter that inverts a boolean, for one-way bindings only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace GardeRel
{
    public class OppositeBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            // Non-boolean values, including null, pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
