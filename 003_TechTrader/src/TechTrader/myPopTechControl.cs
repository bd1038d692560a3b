using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using TechLine.Controller;

namespace TechTrader
{
    /// <summary>
    /// 彈出視窗內的圖表頁籤
    /// </summary>
    public class myPopTechControl : UserControl
    {
        private MultiMainControl m_mainCtrl;
        private TabControl tab = new TabControl();
        private TabItem ti = new TabItem();

        public TechControl getTechControl { get { return ti.Content as TechControl; } }

        public myPopTechControl(MultiMainControl mainCtrl)
        {
            m_mainCtrl = mainCtrl;
            tab.Items.Add(ti);
            Content = tab;
            PreviewKeyDown += myPopTechControl_PreviewKeyDown;
        }

        public void changeContent(TechControl tc)
        {
            tab.Tag = tc.Tag;
            ti.Header = MultiMainControl.TC_getShowSymbol(tc.m_symbol);
            ti.Content = tc;
            ti.Style = Func.GetResource("CloseTabItemStyle") as Style;
            ti.ApplyTemplate();
            var closeButton = ti.Template.FindName("CloseButton", ti) as Button;
            if (closeButton != null)
            {
                closeButton.Click += tc.m_parent.btn_close_Click;
                closeButton.Tag = ti;
            }
        }

        public void TC_Close()
        {
            PreviewKeyDown -= myPopTechControl_PreviewKeyDown;
            ti.Content = null;
            m_mainCtrl = null;
        }

        private void myPopTechControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Add || e.Key == Key.OemPlus)
                m_mainCtrl.TC_KeyRL.Add(-10);
            else if (e.Key == Key.Down || e.Key == Key.Subtract || e.Key == Key.OemMinus)
                m_mainCtrl.TC_KeyRL.Add(10);
            else if (e.Key == Key.Delete)
                m_mainCtrl.Delete_Key();
            else if (e.Key == Key.Right)
                m_mainCtrl.SetLeft();
            else if (e.Key == Key.Left)
                m_mainCtrl.SetRight();
            else
                return;
            e.Handled = true;
        }
    }
}
