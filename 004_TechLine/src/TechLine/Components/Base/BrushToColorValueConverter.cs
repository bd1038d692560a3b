using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace TechLine.Components.Base
{
    public class BrushToColorValueConverter : IValueConverter
    {
        /// <summary>
        /// Only a SolidColorBrush has a single color. Null or any other brush maps to Transparent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush brush = value as SolidColorBrush;
            return brush != null ? brush.Color : Colors.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a Color converts back to null.
            return value is Color ? new SolidColorBrush((Color)value) : null;
        }
    }
}
