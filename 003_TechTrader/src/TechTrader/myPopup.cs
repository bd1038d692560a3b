/*
 * A popup whose single grid child is replaced by changeContent. m_parent must be set beforehand: a
 * ColorCanvas is then bound to the parent colorPicker's SelectedColor, so a palette pick changes
 * the line colour.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;

namespace TechTrader
{
    /// <summary>
    /// 週期/色盤彈出視窗
    /// </summary>
    public class myPopup : Popup
    {
        public UserControl1 m_parent;
        public int m_type = -1;
        public int m_linetype = -1;
        private Grid main_grid = new Grid();

        public myPopup()
        {
            this.Child = main_grid;
        }

        public void changeContent(UserControl uc)
        {
            //色盤選色即為畫線顏色
            if (uc is ColorCanvas && m_parent != null)
                uc.SetBinding(ColorCanvas.SelectedColorProperty, new Binding("SelectedColor") { Source = m_parent.colorPicker });
            // Clearing first leaves only the newest control in the popup.
            main_grid.Children.Clear();
            main_grid.Children.Add(uc);
        }
    }
}
