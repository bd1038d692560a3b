/*
 * Turns a signed long change into display text, with ▲ for rises and ▼ for falls, and parses such
 * text back into raw units.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace TechLine.Components.Base
{
    public class ValueToUPDOWNConverter : IValueConverter
    {
        #region IValueConverter 成員

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0;
            if (value is string)
                return double.Parse(value.ToString().Trim(' ', '▲', '▼')) * ClassLibrary.Quote.QuoteStaticInfo.DecFormatMutiple;

            return 0;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "-";
            if (value is long )
            {
                string sx = "";
                // A long value needs the main control as parameter. With no symbol it is divided
                // by DecFormatMutiple; otherwise it is formatted for that symbol.
                if (parameter == null)
                    return "";
                if ((long)value > 0)
                        sx = "▲";                
                else if ((long)value < 0)
                   sx = "▼";
                string symbol = (((Controller.MainControlInterface)parameter).TC_Symbol);
                if (string.IsNullOrEmpty(symbol))
                    return sx + ((long)value / ClassLibrary.Quote.QuoteStaticInfo.DecFormatMutiple).ToString();
                else
                    return sx + TCoreAPI.Util.ConvertToDisplay(symbol, (long)value);
            }
            else if(value is int)
                return value.ToString();
            // Null and types other than long or int show as a dash.
            return "-";
        }

        #endregion
    }
}
