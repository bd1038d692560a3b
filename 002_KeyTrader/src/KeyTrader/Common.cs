/*
 * Helpers: a color-type lookup forwarded to Order.Common, and a search of the WPF visual tree for
 * the first descendant of a given type.
 */
using System.Windows;
using System.Windows.Media;

namespace KeyTrader
{
    public static class Common
    {
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            return Order.Common.getColorType(type, value, reference, upper, lower);
        }

        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth-first: each child is tested and then searched before the next sibling is
            // tried. A null parent returns null.
            for (int i = 0; parent != null && i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
