/*
 * Hides an element when a sound tracker position equals the position named by ConverterParameter,
 * and shows it otherwise; it converts one way only, and unknown names or non-position values throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using GardeRel.Data;
using SoundTrackerPosition = GardeRel.Data.SoundTrackerConfig.SoundTrackerPosition;
using System.Globalization;

namespace GardeRel
{
    public class SoundTrackerPositionToVisibilityConverter : IValueConverter
    {
        private static readonly Dictionary<string, SoundTrackerPosition> _stringToPosition = 
            new Dictionary<string, SoundTrackerPosition>
        {
            {"Left", SoundTrackerPosition.Left},
            {"Top", SoundTrackerPosition.Top},
            {"Right", SoundTrackerPosition.Right},
            {"Bottom", SoundTrackerPosition.Bottom}
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SoundTrackerPosition)
            {
                SoundTrackerPosition position = (SoundTrackerPosition)value;
                string name = (string)parameter;
                if (_stringToPosition.ContainsKey(name))
                {
                    // Hidden rather than Collapsed keeps the element's layout space; e.g. position
                    // Left with parameter "Left" gives Hidden, while "Top" gives Visible.
                    return (position == _stringToPosition[name]) ? Visibility.Hidden : Visibility.Visible;
                }
            }
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
