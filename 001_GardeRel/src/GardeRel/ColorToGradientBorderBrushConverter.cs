/*
 * Turns a SolidColorBrush into a two-stop LinearGradientBrush for borders. It copies the direction
 * and stop offsets from the application resource ColorGradientBorderBrush and recolors the stops
 * through the HSV helpers on AudioPad. The start stop keeps the hue at reduced saturation and
 * brightness. The end stop shifts the hue by 20 and is paler at a fixed brightness. The conversion
 * is one-way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace GardeRel
{
    public class ColorToGradientBorderBrushConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast throws if the bound value is not a SolidColorBrush.
            System.Windows.Media.SolidColorBrush colorBrush = (System.Windows.Media.SolidColorBrush)value;

            // The resource must exist and have at least two gradient stops, because indexes 0 and
            // 1 are read below.
            LinearGradientBrush sourceGradient = (LinearGradientBrush)System.Windows.Application.Current.FindResource("ColorGradientBorderBrush");
            LinearGradientBrush brush = new LinearGradientBrush();

            brush.StartPoint = sourceGradient.StartPoint;
            brush.EndPoint = sourceGradient.EndPoint;

            Color c = colorBrush.Color;

            System.Drawing.Color mycolor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);

            double hue, saturation, brightness;
            GardeRel.Data.AudioPad.ColorToHSV(mycolor, out hue, out saturation, out brightness);

            // For a color with saturation 1.0 and brightness 1.0, the end stop gets saturation 0.3
            // and brightness 0.8, and the start stop gets saturation 0.7 and brightness 0.8.
            System.Drawing.Color endDrawingColor = GardeRel.Data.AudioPad.ColorFromHSV(hue + 20, saturation * 0.3, 0.8);
            // The source alpha is not passed to ColorFromHSV, so the stop alpha is whatever that
            // helper returns.
            Color endColor = Color.FromArgb(endDrawingColor.A, endDrawingColor.R, endDrawingColor.G, endDrawingColor.B);

            System.Drawing.Color startDrawingColor = GardeRel.Data.AudioPad.ColorFromHSV(hue, saturation * 0.7, brightness * 0.8);
            Color startColor = Color.FromArgb(startDrawingColor.A, startDrawingColor.R, startDrawingColor.G, startDrawingColor.B);

            GradientStop stop = new GradientStop();
            stop.Color = startColor;

            stop.Offset = sourceGradient.GradientStops[0].Offset;
            brush.GradientStops.Add(stop);

            GradientStop stopb = new GradientStop();
            stopb.Color = endColor;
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
