/*
 * Turns a bool into Visible for true and Collapsed for false, so a bound element takes no layout
 * space when hidden; any non-bool value throws, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace GardeRel
{
    public class BoolToCollapsedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool)) throw new InvalidOperationException("The target must be a boolean");
            bool boolValue = (bool)value;

            return boolValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
