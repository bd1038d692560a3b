/*
 * A value converter that totals a group row's daily profit, plus a shared dictionary of group
 * expand states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Order.Converter
{
    /// <summary>
    /// 群組列(PositionData)的當日損益合計
    /// </summary>
    public class GroupPLConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable items = value as IEnumerable;
            // Only PositionData items are summed; other item types are skipped. The result is
            // formatted with "N" in the current culture, not the culture argument. A value that is
            // not enumerable gives an empty string.
            return items == null ? "" : items.OfType<PositionData>().Sum(p => p.DayPL).ToString("N");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 群組展開狀態 (key: 群組名稱)
    /// </summary>
    public class IsExpandConverter
    {
        /// <summary>
        /// The dictionary is static, so one state per group name is shared by every grid that reads
        /// it.
        /// </summary>
        public static Dictionary<string, bool> dict = new Dictionary<string, bool>();
    }
}
