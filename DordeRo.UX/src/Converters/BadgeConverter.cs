using System;
using System.Globalization;
using System.Windows.Data;

namespace DordeRo.UX.Converters
{
    /// <summary>
    /// IsSelected to badge content: a tick when selected, none otherwise.
    /// </summary>
    public class BadgeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool selected && selected ? "\u2713" : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
