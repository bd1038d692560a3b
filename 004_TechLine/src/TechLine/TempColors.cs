/*
 * Builds colour lists for the colour picker. GetAvailableColorList reflects over every static
 * property of Colors, and GetStandardColorList parses sixteen fixed names. Each call returns a new
 * collection.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace TechLine
{
    /// <summary>
    /// ColorPicker 的色盤
    /// </summary>
    public static class TempColors
    {
        public static ObservableCollection<ColorItem> GetAvailableColorList()
        {
            return new ObservableCollection<ColorItem>(typeof(Colors).GetProperties().Select(p => new ColorItem((Color)p.GetValue(null, null), p.Name)));
        }

        public static ObservableCollection<ColorItem> GetStandardColorList()
        {
            string[] names = { "Transparent", "White", "Silver", "Gray", "Black", "Red", "Orange", "Gold", "Yellow", "Lime", "Green", "Cyan", "Blue", "Purple", "Magenta", "Brown" };
            // ColorConverter.ConvertFromString turns each known colour name into its Color.
            return new ObservableCollection<ColorItem>(names.Select(n => new ColorItem((Color)ColorConverter.ConvertFromString(n), n)));
        }
    }
}
