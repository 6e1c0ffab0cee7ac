using System;
using System.Windows.Data;
using System.Windows.Media;

namespace GardeRel
{
    /// <summary>
    /// Expects a SolidColorBrush as the value. The ColorGradientBrush resource must have at least
    /// two stops; it supplies the direction and stop offsets. Otherwise the cast or the index
    /// throws.
    /// </summary>
    public class ColorToGradientConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.SolidColorBrush color = (System.Windows.Media.SolidColorBrush)value;

            LinearGradientBrush sourceGradient = (LinearGradientBrush)System.Windows.Application.Current.FindResource("ColorGradientBrush");
            LinearGradientBrush brush = new LinearGradientBrush();

            brush.StartPoint = sourceGradient.StartPoint;
            brush.EndPoint = sourceGradient.EndPoint;
        
            Color c = color.Color;
            // Converted because the HSV helpers take System.Drawing colours.
            System.Drawing.Color test = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);

            double hue, saturation, brightness;
            GardeRel.Data.AudioPad.ColorToHSV(test, out hue, out saturation, out brightness);

            // End stop: 70% saturation at full brightness. Start stop: same hue and saturation at
            // half brightness. For example, saturation 1.0 and brightness 0.8 give stops of
            // 0.7/0.4 and 0.7/1.0.
            System.Drawing.Color _Color = GardeRel.Data.AudioPad.ColorFromHSV(hue, saturation * 0.7, 1.0);
            Color _ColorA = Color.FromArgb(_Color.A, _Color.R, _Color.G, _Color.B);
            System.Drawing.Color _ColorB = GardeRel.Data.AudioPad.ColorFromHSV(hue, saturation * 0.7, brightness * 0.5);
            Color _ColorB2 = Color.FromArgb(_ColorB.A, _ColorB.R, _ColorB.G, _ColorB.B);

            GradientStop stop = new GradientStop();
            stop.Color = _ColorB2;
            stop.Offset = sourceGradient.GradientStops[0].Offset;
            brush.GradientStops.Add(stop);

            GradientStop stopb = new GradientStop();
            stopb.Color = _ColorA;
            stopb.Offset = sourceGradient.GradientStops[1].Offset;
            brush.GradientStops.Add(stopb);

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
