using System;
using System.Globalization;
using System.Windows.Data;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 價格(×1e10)轉顯示字串, parameter 為 MainControlInterface
    /// </summary>
    public class ValueToPriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a long, a zero value, and a parameter that is not a
            // MainControlInterface all show "-". So a zero price is never formatted.
            if (!(value is long) || (long)value == 0 || !(parameter is Controller.MainControlInterface))
                return "-";
            return ((Controller.MainControlInterface)parameter).TC_ValueFormat((long)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This binding is display-only, and converting back throws.
            throw new NotSupportedException();
        }
    }
}
