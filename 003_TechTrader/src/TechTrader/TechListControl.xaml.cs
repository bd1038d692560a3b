/*
 * User control with no behavior of its own beyond loading its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;


using I4Framework;
using Define = I4Framework.Define;

using TechApp;

namespace TechTrader
{
    /// <summary>
    /// TechListControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechListControl : UserControl
    {


        public TechListControl()
        {
            InitializeComponent();

        }



    }
}
