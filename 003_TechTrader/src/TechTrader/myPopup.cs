using System;
using System.Windows.Controls;
using System.Windows.Media;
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
        private UserControl m_content;

        public new void changeContent(UserControl uc)
        {
            m_content = uc;
            base.changeContent(uc);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ColorCanvas canvas = m_content as ColorCanvas;
            if (canvas != null && m_parent != null)
                m_parent.colorPicker.SelectedColor = (Color)canvas.GetValue(ColorCanvas.SelectedColorProperty);
        }
    }
}
