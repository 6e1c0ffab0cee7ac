/*
 * Converts a Visibility source for one-way bindings: Collapsed stays Collapsed, and Visible or
 * Hidden become Visible.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace GardeRel
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                // The unboxing cast needs a Visibility source. Any other source type throws
                // InvalidCastException here.
                Visibility state = (Visibility)value;

                if (state == Visibility.Collapsed)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            else
            {
                throw new InvalidOperationException("Converter can only convert to value of type Visibility.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any TwoWay or OneWayToSource binding that uses this converter throws as soon as a
            // value flows back to the source.
            throw new Exception("Invalid call - one way only");
        }

    }
}
