/*
 * One-way WPF binding converter that keeps Collapsed and turns any other Visibility, including
 * Hidden, into Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GardeRel
{
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a Visibility, or the cast throws; any target type other than
        /// Visibility throws InvalidOperationException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                Visibility visibility = (Visibility)value;

                if (visibility == Visibility.Collapsed)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }

            throw new InvalidOperationException("Converter can only convert to value of type Visibility.");
        }

        /// <summary>
        /// Bindings must be one way; any write-back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Invalid call - one way only");
        }
    }
}
