/*
 * Maps true to Collapsed and false to Visible, so the element drops out of layout while the bound
 * flag is set; non-bool values throw InvalidOperationException and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace GardeRel
{
    public class OppositeBoolToCollapsedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool)) throw new InvalidOperationException("The target must be a boolean");
            bool boolValue = (bool)value;

            return boolValue ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
