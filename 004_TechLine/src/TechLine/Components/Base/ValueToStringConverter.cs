using System;
using System.Globalization;
using System.Windows.Data;

namespace TechLine.Components.Base
{
    public class ValueToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only long and int are printed. Null and every other type show "-".
            return value is long || value is int ? value.ToString() : "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This binding is display-only, and converting back throws.
            throw new NotSupportedException();
        }
    }
}
