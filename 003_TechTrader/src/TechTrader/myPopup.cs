using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;

namespace TechTrader
{
    /// <summary>
    /// 週期/色盤彈出視窗
    /// </summary>
    public class myPopup : TechLine.Container.myPopup
    {
        public UserControl1 m_parent;
        public int m_linetype = -1;

        public new void changeContent(UserControl uc)
        {
            //色盤選色即為畫線顏色
            if (uc is ColorCanvas && m_parent != null)
                uc.SetBinding(ColorCanvas.SelectedColorProperty, new Binding("SelectedColor") { Source = m_parent.colorPicker });
            base.changeContent(uc);
        }
    }
}
