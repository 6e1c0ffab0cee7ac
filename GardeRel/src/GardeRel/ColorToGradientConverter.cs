/*
 * Builds a two-stop LinearGradientBrush from a pad's SolidColorBrush, copying start point, end
 * point and stop offsets from the application resource ColorGradientBrush. Both colors are
 * recomputed through the AudioPad HSV helpers. Both stops keep the pad's hue and 70% of its
 * saturation and differ only in brightness. ConvertBack throws, so bindings must be one way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GardeRel
{
    public class ColorToGradientConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // A value that is not a SolidColorBrush makes this cast throw InvalidCastException;
            // null fails later at padColor.Color.
            SolidColorBrush padColor = (SolidColorBrush)value;
            LinearGradientBrush resourcesGradient = (LinearGradientBrush)Application.Current.FindResource("ColorGradientBrush");

            LinearGradientBrush gradient = new LinearGradientBrush();
            gradient.StartPoint = resourcesGradient.StartPoint;
            gradient.EndPoint = resourcesGradient.EndPoint;

            Color color = padColor.Color;
            System.Drawing.Color systemColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

            double hue = 0;
            double saturation = 0;
            double brightness = 0;
            GardeRel.Data.AudioPad.ColorToHSV(systemColor, out hue, out saturation, out brightness);

            // Brightness is fixed at 1.0 for the light stop and halved for the dark one; e.g. a
            // pad at brightness 0.6 spans 0.3 to 1.0.
            System.Drawing.Color systemLight = GardeRel.Data.AudioPad.ColorFromHSV(hue, saturation * 0.7, 1.0);
            Color lighter = Color.FromArgb(systemLight.A, systemLight.R, systemLight.G, systemLight.B);

            System.Drawing.Color systemDark = GardeRel.Data.AudioPad.ColorFromHSV(hue, saturation * 0.7, brightness * 0.5);
            Color darker = Color.FromArgb(systemDark.A, systemDark.R, systemDark.G, systemDark.B);

            GradientStop stop1 = new GradientStop();
            stop1.Color = darker;
            // The darker color takes the resource's first offset, so the fade direction follows
            // that resource's StartPoint and EndPoint.
            stop1.Offset = resourcesGradient.GradientStops[0].Offset;
            gradient.GradientStops.Add(stop1);

            GradientStop stop2 = new GradientStop();
            stop2.Color = lighter;
            stop2.Offset = resourcesGradient.GradientStops[1].Offset;
            gradient.GradientStops.Add(stop2);

            return gradient;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
