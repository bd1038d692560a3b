/*
 * Code-behind for a user control that only loads its XAML layout and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace TechOrder2
{
    /// <summary>
    /// OrderChange.xaml 的互動邏輯
    /// </summary>
    public partial class OrderChange : UserControl
    {
        public OrderChange()
        {
            InitializeComponent();
        }
    }
}
