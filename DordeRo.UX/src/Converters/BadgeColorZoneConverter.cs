using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DordeRo.UX.Converters
{
    /// <summary>
    /// Fill brush to the foreground brush drawn on it: black on light fills, white on dark ones;
    /// black when there is no solid fill.
    /// </summary>
    public class BadgeColorZoneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fill = value as SolidColorBrush;
            if (fill == null)
                return Brushes.Black;
            var c = fill.Color;
            return 0.299 * c.R + 0.587 * c.G + 0.114 * c.B > 128 ? Brushes.Black : Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
