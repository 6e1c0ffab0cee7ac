/*
 * Binds a sound tracker position to a group of radio buttons, each button passing one of the four
 * position names as its ConverterParameter. Convert reports whether the position is that button's
 * own, and ConvertBack turns a newly checked button into its position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using GardeRel.Data;
using SoundTrackerPosition = GardeRel.Data.SoundTrackerConfig.SoundTrackerPosition;
using System.Globalization;

namespace GardeRel
{
    public class SoundTrackerPositionToRadioButtonCheckedStateConverter : IValueConverter
    {
        /// <summary>
        /// Only the four fixed positions have names, so a Custom position matches none of them and
        /// every button reads unchecked.
        /// </summary>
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
                // An unknown name or a value that is not a position reaches the
                // NotSupportedException below; a null parameter makes ContainsKey throw
                // ArgumentNullException instead.
                if (_stringToPosition.ContainsKey(name))
                {
                    return position == _stringToPosition[name];
                }
            }
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool radioValue = (bool)value;
                if(radioValue)
                {
                    string name = (string)parameter;
                    if (_stringToPosition.ContainsKey(name))
                    {
                        return _stringToPosition[name];
                    }
                }
                else
                {
                    // An unchecked button leaves the position to the button checked in its place.
                    return Binding.DoNothing;
                }
            }
            // A non-bool value or unknown name maps back to Custom.
            return SoundTrackerPosition.Custom;
        }
    }
}
