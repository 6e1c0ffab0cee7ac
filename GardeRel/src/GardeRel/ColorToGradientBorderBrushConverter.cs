/*
 * Turns a pad's SolidColorBrush into a two-stop border gradient. Its start point, end point and
 * stop offsets come from the application resource ColorGradientBorderBrush, while both colors are
 * recomputed from the pad color through the AudioPad HSV helpers. The first stop gets a darker
 * shade, and the second a paler one with shifted hue. Conversion runs one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GardeRel
{
    public class ColorToGradientBorderBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            SolidColorBrush padColor = (SolidColorBrush)value;
            // The resource must be a LinearGradientBrush with at least two stops; only its
            // geometry and offsets are copied, never its colors.
            LinearGradientBrush resourcesGradient = (LinearGradientBrush)Application.Current.FindResource("ColorGradientBorderBrush");

            LinearGradientBrush gradient = new LinearGradientBrush();
            gradient.StartPoint = resourcesGradient.StartPoint;
            gradient.EndPoint = resourcesGradient.EndPoint;

            Color color = padColor.Color;
            System.Drawing.Color systemColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

            double hue = 0;
            double saturation = 0;
            double brightness = 0;
            GardeRel.Data.AudioPad.ColorToHSV(systemColor, out hue, out saturation, out brightness);

            // Light shade: hue plus 20, 30% of the saturation and a fixed brightness of 0.8, so
            // the pad's own brightness does not affect it. Example: saturation 0.5 becomes 0.15.
            System.Drawing.Color systemLight = GardeRel.Data.AudioPad.ColorFromHSV(hue + 20, saturation * 0.3, 0.8);
            Color lighter = Color.FromArgb(systemLight.A, systemLight.R, systemLight.G, systemLight.B);

            // Dark shade keeps the hue, with 70% of the saturation and brightness; e.g. brightness
            // 0.5 becomes 0.4.
            System.Drawing.Color systemDark = GardeRel.Data.AudioPad.ColorFromHSV(hue, saturation * 0.7, brightness * 0.8);
            Color darker = Color.FromArgb(systemDark.A, systemDark.R, systemDark.G, systemDark.B);

            GradientStop stop1 = new GradientStop();
            stop1.Color = darker;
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
