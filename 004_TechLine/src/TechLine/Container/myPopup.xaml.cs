/*
 * Popup that hosts one user control at a time in its grid; m_type is a marker that callers set to
 * remember how they last configured it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TechLine.Container
{
    /// <summary>
    /// myPopup.xaml 的互動邏輯
    /// </summary>
    public partial class myPopup : System.Windows.Controls.Primitives.Popup
    {
        public int m_type = -1;

        public myPopup()
        {
            InitializeComponent();
        }

        public void changeContent(UserControl uc)
        {
            // Clearing first keeps exactly one child, so new content replaces the old.
            main_grid.Children.Clear();
            main_grid.Children.Add(uc);
        }

        public void TC_Clear()
        {
            main_grid.Children.Clear();
        }
    }
}
