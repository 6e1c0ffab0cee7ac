/*
 * Turns a SolidColorBrush into a two-stop LinearGradientBrush that keeps the same hue. It takes
 * the direction and stop offsets from the application resource ColorGradientBrush. Both stops get
 * 70% of the source saturation. The start stop is darkened to half the source brightness, and the
 * end stop is at full brightness. It works only in one direction.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace GardeRel
{
    public class ColorToGradientConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast throws if the bound value is not a SolidColorBrush.
            System.Windows.Media.SolidColorBrush colorBrush = (System.Windows.Media.SolidColorBrush)value;

            // The resource needs at least two gradient stops, because their offsets are reused for
            // the new stops.
            LinearGradientBrush sourceGradient = (LinearGradientBrush)System.Windows.Application.Current.FindResource("ColorGradientBrush");
            LinearGradientBrush brush = new LinearGradientBrush();

            brush.StartPoint = sourceGradient.StartPoint;
            brush.EndPoint = sourceGradient.EndPoint;
        
            Color c = colorBrush.Color;
            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);

            double hue, saturation, brightness;
            GardeRel.Data.AudioPad.ColorToHSV(drawingColor, out hue, out saturation, out brightness);

            // For a source brightness of 0.6, the start stop gets 0.3 and the end stop gets 1.0,
            // so the gradient runs from dark to bright in the source hue.
            System.Drawing.Color endDrawingColor = GardeRel.Data.AudioPad.ColorFromHSV(hue, saturation * 0.7, 1.0);
            Color endColor = Color.FromArgb(endDrawingColor.A, endDrawingColor.R, endDrawingColor.G, endDrawingColor.B);
            System.Drawing.Color startDrawingColor = GardeRel.Data.AudioPad.ColorFromHSV(hue, saturation * 0.7, brightness * 0.5);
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
